/*
 * Base for services that resolve a model file name to a physics list across three databases:
 * default, custom, and one filled from a loaded file. Subclasses provide Initialize and the
 * custom-loading methods. InitializeModelIdToPathMap indexes physics files by model id from the
 * LDraw home folder, the update folders, and the custom and official folders.
 * IsPhysicsForModelLoaded starts on-demand loads and reports false while a load is pending,
 * whereas GetPhysicsListForModel only reads what is already loaded. Model ids are lower-cased file
 * names without extension, redirected to a base part when the part mapping names one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Services.LDraw;
using Studio.Application.Utility;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Zenject;

namespace Studio.Application.Services.Physics
{
    public abstract class
        PhysicsDatabaseService<TDatabase, TPhysics, TFile> : IPhysicsDatabaseService<TPhysics, TFile>, IPhysicsDatabaseService, IInitializable where TDatabase : PhysicsBaseDatabase<TPhysics, TFile> where 
        TPhysics : IPhysics where 
        TFile : PhysicsFile
    {
        
        protected IFileSystemService _fileSystemService;
        /// <summary>
        /// Maps model id to physics path for the LDraw home folder and the update folders; entries
        /// from update folders overwrite earlier ones.
        /// </summary>
        protected Dictionary<string, string> _modelIdToPathMap = new Dictionary<string, string>();
        protected INewPartsUpdatePathList _newPartsUpdatePathList;
        protected IPartInfoService _partInfoService;
        
        /// <summary>
        /// Filled by LoadPhysics with TryAdd, so the first file found for an id wins;
        /// _customModelIdToPathMap below works the same way.
        /// </summary>
        protected Dictionary<string, string> _officialIdToPathMap = new Dictionary<string, string>();
        protected Dictionary<string, string> _customModelIdToPathMap = new Dictionary<string, string>();
        /// <summary>
        /// Ids whose load is in flight; each one is removed by the completion callback passed to
        /// LoadPhysicsForModel.
        /// </summary>
        protected HashSet<string> _modelIdSetInReaderQueue = new HashSet<string>();
        
        protected string _lDrawHomeDirectory;
        protected TDatabase _defaultDatabase;
        protected TDatabase _customDatabase;
        /// <summary>
        /// Within this class it is filled only through UpdateLoadedFileCustomPhysics, never from
        /// the path maps.
        /// </summary>
        protected TDatabase _loadedFileCustomDatabase;
        
        /// <summary>
        /// The name is lower-cased before the extension is stripped, so "Parts/3001.DAT" gives
        /// "3001".
        /// </summary>
        protected string GetModelIdForModelFileName(string modelFileName)
        {
            return Path.GetFileNameWithoutExtension(modelFileName.ToLower());
        }

        /// <summary>
        /// Follows the mapping chain from each StudioItemNo to its BaseStudioItemNo until an entry
        /// is its own base or a lookup returns null, and keeps the LDraw number of the last entry
        /// it resolved. For example, if A's base is B and B is its own base, the id becomes B's
        /// LDraw number without extension. With no mapping, the lower-cased input name is used.
        /// </summary>
        protected string GetBaseModelIdForModelFileName(string modelFileName)
        {
            string realModelFileNameId = modelFileName.ToLower();

            PartInfo partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(modelFileName);

            if (partInfo != null)
            {
                PartInfo itWorksPartInfo = partInfo;
                while (itWorksPartInfo != null && !itWorksPartInfo.StudioItemNo.Equals(itWorksPartInfo.BaseStudioItemNo))
                {
                    itWorksPartInfo = _partInfoService.GetMappingInfoFromStudioItemNo(itWorksPartInfo.BaseStudioItemNo);
                    
                    if (itWorksPartInfo != null)
                    {
                        realModelFileNameId = itWorksPartInfo.LDrawItemNo.ToLower();
                    }
                }
            }
            
            return Path.GetFileNameWithoutExtension(realModelFileNameId);
        }

        /// <summary>
        /// A null name returns null. Otherwise the first non-null list from default, custom, then
        /// loaded-file database wins, and a miss returns a new empty list. No loading happens here;
        /// IsPhysicsForModelLoaded starts loads.
        /// </summary>
        public List<TPhysics> GetPhysicsListForModel(string modelFileName)
        {
            if (modelFileName == null)
            {
                return null;
            }

            string modelId = GetBaseModelIdForModelFileName(modelFileName);

            List<TPhysics> physicsList;
            lock (this)
            {
                physicsList = _defaultDatabase.GetPhysicsListForModel(modelId);
                if (physicsList == null)
                {
                    physicsList = _customDatabase.GetPhysicsListForModel(modelId);
                }

                if (physicsList == null)
                {
                    physicsList = _loadedFileCustomDatabase.GetPhysicsListForModel(modelId);
                }
            }

            if (physicsList == null)
            {
                physicsList = new List<TPhysics>();
            }

            return physicsList;
        }

        /// <summary>
        /// A null name, or an id that is already loaded or unknown to every map, returns true. An
        /// id that is already queued returns false without starting another read. Otherwise a load
        /// starts from the first map that knows the id, checked in the order home/update, official,
        /// custom, and the method returns false until that load completes.
        /// </summary>
        public bool IsPhysicsForModelLoaded(string modelFileName)
        {
            lock (this)
            {
                if (modelFileName == null)
                {
                    return true;
                }

                string modelId = GetBaseModelIdForModelFileName(modelFileName);

                if (_defaultDatabase.GetPhysicsListForModel(modelId) != null ||
                    _customDatabase.GetPhysicsListForModel(modelId) != null)
                {
                    return true;
                }

                if (_modelIdSetInReaderQueue.Contains(modelId))
                {
                    return false;
                }

                if (_modelIdToPathMap.TryGetValue(modelId, out string physicsPath))
                {
                    _modelIdSetInReaderQueue.Add(modelId);
                    // The callback removes the id from the queue when the database finishes, which
                    // is what IsLoadingItems watches.
                    _defaultDatabase.LoadPhysicsForModel(physicsPath, modelId, delegate { _modelIdSetInReaderQueue.Remove(modelId); });

                    return false;
                }
                
                if (_officialIdToPathMap.TryGetValue(modelId, out string officialPath))
                {
                    _modelIdSetInReaderQueue.Add(modelId);
                    // Official files load into the default database, not a separate one.
                    _defaultDatabase.LoadPhysicsForModel(officialPath, modelId, delegate { _modelIdSetInReaderQueue.Remove(modelId); });

                    return false;
                }
                
                if (_customModelIdToPathMap.TryGetValue(modelId, out string customPath))
                {
                    _modelIdSetInReaderQueue.Add(modelId);
                    // Custom files load into the custom database.
                    _customDatabase.LoadPhysicsForModel(customPath, modelId, delegate { _modelIdSetInReaderQueue.Remove(modelId); });

                    return false;
                }

                List<TPhysics> physicsForModel = _loadedFileCustomDatabase?.GetPhysicsListForModel(modelId);
                
                return true;
            }
        }

        /// <summary>
        /// Only _modelIdToPathMap is cleared. The official and custom maps keep their entries and
        /// use TryAdd, so re-running this keeps their earlier paths.
        /// </summary>
        protected void InitializeModelIdToPathMap(string physicsDirectoryName, string physicsExtensionName, string customPhysicsDirectoryPath, 
            string officialPhysicsDirectoryPath)
        {
            _modelIdToPathMap.Clear();
            
            string physicsDirectoryPath = Path.Combine(_lDrawHomeDirectory, physicsDirectoryName);
            
            if (_fileSystemService.DirectoryExists(physicsDirectoryPath)) {
                string[] files = _fileSystemService.EnumerateFiles(physicsDirectoryPath, null);

                foreach (string file in files)
                {
                    if (file.EndsWith(physicsExtensionName))
                    {
                        // Backslashes become forward slashes before the name is extracted and the
                        // path is stored.
                        string physicsPath = file.Replace("\\", "/").Trim();
                        string modelFileName = LDrawPathUtility.ExtractFileNameFromPath(physicsPath);
                        // Dictionary.Add throws if two files in the home folder resolve to the
                        // same id.
                        _modelIdToPathMap.Add(GetModelIdForModelFileName(modelFileName), physicsPath);
                    }
                }
            }

            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // Folders are processed in the returned order, and the indexer lets each later
                // folder override earlier folders and the home folder.
                List<string> newPartsFolders = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
                foreach (string folder in newPartsFolders) 
                {
                    string physicsDirectoryNewPartsFolderPath = Path.Combine(folder, physicsDirectoryName);
                    if (_fileSystemService.DirectoryExists(physicsDirectoryNewPartsFolderPath)) {
                        string[] files = _fileSystemService.EnumerateFiles(physicsDirectoryNewPartsFolderPath, null);
                        
                        foreach (string file in files)
                        {
                            if (file.EndsWith(physicsExtensionName))
                            {
                                string modelFileName = LDrawPathUtility.ExtractFileNameFromPath(file.Replace("\\", "/").Trim());
                                _modelIdToPathMap[GetModelIdForModelFileName(modelFileName)] = file.Replace("\\", "/").Trim();
                            }
                        }
                    }
                }
            }
            
            LoadPhysicsFromPath(physicsExtensionName, customPhysicsDirectoryPath, officialPhysicsDirectoryPath);
        }

        protected void LoadPhysicsFromPath(string physicsExtensionName, string customPhysicsDirectoryPath, string officialPhysicsDirectoryPath)
        {
            LoadPhysics(customPhysicsDirectoryPath, physicsExtensionName, _customModelIdToPathMap);
            if (officialPhysicsDirectoryPath != null)
            {
                LoadPhysics(officialPhysicsDirectoryPath, physicsExtensionName, _officialIdToPathMap);
            }
        }
        
        /// <summary>
        /// Unlike the home-folder scan, this uses System.IO directly, lower-cases the file name and
        /// skips names starting with a dot.
        /// </summary>
        protected void LoadPhysics(string customPhysicsDirectoryPath, string physicsExtensionName, Dictionary<string, string> physicsDictionary)
        {
            // A missing folder is skipped without error.
            if (!Directory.Exists(customPhysicsDirectoryPath))
            {
                return;
            }

            string[] customPhysicsFilesPath = Directory.GetFiles(customPhysicsDirectoryPath);

            foreach (string customPhysicsFilePath in customPhysicsFilesPath)
            {
                if (customPhysicsFilePath.EndsWith(physicsExtensionName))
                {
                    string path = customPhysicsFilePath.Replace("\\", "/").Trim();
                    string modelFileName = LDrawPathUtility.ExtractFileNameFromPath(path).ToLower();

                    if (!modelFileName.StartsWith("."))
                    {
                        string modelId = GetModelIdForModelFileName(modelFileName);
                        physicsDictionary.TryAdd(modelId, path);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the loaded databases but keeps the path maps, so later IsPhysicsForModelLoaded
        /// calls can load the same ids again.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                _defaultDatabase.Clear();
                _customDatabase.Clear();
                _loadedFileCustomDatabase.Clear();
            }
        }

        public abstract void LoadCustomPhysics();

        public abstract void LoadCustomPhysicsFrom(string path);

        public void UpdateLoadedFileCustomPhysics(Dictionary<string, TFile> customPhysicsDic)
        {
            lock (this)
            {
                _loadedFileCustomDatabase.LoadPhysicsForModel(customPhysicsDic);
            }
        }

        /// <summary>
        /// True while any load started by IsPhysicsForModelLoaded has not yet reported completion.
        /// </summary>
        public bool IsLoadingItems =>
            _modelIdSetInReaderQueue.Count > 0;

        public abstract void Initialize();
    }
}
