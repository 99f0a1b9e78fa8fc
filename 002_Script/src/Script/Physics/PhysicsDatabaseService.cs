/*
 * Maps lower-case part ids to physics files on disk and loads each part's physics on demand into
 * one of three databases. The default database takes files from the LDraw home folder, the update
 * folders and the official folder. The custom database takes files from the user folder. The third
 * database holds physics that come embedded in a loaded file. A subclass's Initialize builds the
 * maps; IsPhysicsForModelLoaded then queues a background read for an unloaded id and returns false
 * until the reader's callback removes the id from the in-queue set. After that,
 * GetPhysicsListForModel returns the loaded physics. Reads and writes of the databases and the
 * in-queue set here are guarded by lock (this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using Script.Supports;
using Script.Supports.StudioPath;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Zenject;

namespace Script.Physics
{
    public abstract class PhysicsDatabaseService<TDatabase, TPhysics, TFile> : IPhysicsDatabaseService<TPhysics, TFile>
        where TDatabase : PhysicsBaseDatabase<TPhysics, TFile>
        where TPhysics : IPhysics
        where TFile : PhysicsFile
    {
        protected IFileSystemService _fileSystemService;
        protected INewPartsUpdatePathList _newPartsUpdatePathList;

        protected string _lDrawHomeDirectory;

        /// <summary>
        /// Receives reads of files from _modelIdToPathMap and _officialIdToPathMap, and is searched
        /// first.
        /// </summary>
        protected TDatabase _defaultDatabase;
        /// <summary>
        /// Receives reads of files listed in _customModelIdToPathMap, and is searched second.
        /// </summary>
        protected TDatabase _customDatabase;
        /// <summary>
        /// Filled only through UpdateLoadedFileCustomPhysics, never by queued reads, and searched
        /// last.
        /// </summary>
        protected TDatabase _loadedFileCustomDatabase;

        /// <summary>
        /// Maps ids to files in the LDraw home physics folder and the update folders;
        /// InitializeModelIdToPathMap clears and rebuilds it.
        /// </summary>
        protected Dictionary<string, string> _modelIdToPathMap = new Dictionary<string, string>();
        /// <summary>
        /// Filled from the official folder, if there is one; the first path seen for an id wins and
        /// is never replaced.
        /// </summary>
        protected Dictionary<string, string> _officialIdToPathMap = new Dictionary<string, string>();
        protected Dictionary<string, string> _customModelIdToPathMap = new Dictionary<string, string>();
        protected HashSet<string> _modelIdSetInReaderQueue = new HashSet<string>(); // ModelId who's file is being read in a queue right now
        
        /// <summary>
        /// True while any queued read has not yet run its completion callback.
        /// </summary>
        public bool IsLoadingItems => _modelIdSetInReaderQueue.Count > 0;
        
        public abstract void LoadCustomPhysics();
        public abstract void LoadCustomPhysicsFrom(string path);
        public abstract void Initialize();

        /// <summary>
        /// Lower-cases the name, then strips the directory and extension: "Parts/3001.COL" gives
        /// "3001".
        /// </summary>
        protected string GetModelIdForModelFileName(string modelFileName)
        {
            return Path.GetFileNameWithoutExtension(modelFileName.ToLower());
        }

        /// <summary>
        /// Follows the part-mapping chain from the file's LDraw entry to its base Studio item, so
        /// that variants share the base part's physics. Each step looks up the current
        /// BaseStudioItemNo and takes that entry's LDraw item number. The loop stops when an entry
        /// is its own base or a lookup returns null, and the last name found is kept. With no
        /// mapping at all, the file name itself is used. Example: x.dat maps to item A with base B;
        /// B maps to y.dat and is its own base, so the id is "y".
        /// </summary>
        protected string GetBaseModelIdForModelFileName(string modelFileName)
        {
            var result = modelFileName.ToLower();

            var partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(modelFileName);

            if (partInfo is not null)
            {
                var currentPartInfo = partInfo;

                while (currentPartInfo is not null && !currentPartInfo.StudioItemNo.Equals(currentPartInfo.BaseStudioItemNo))
                {
                    currentPartInfo = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(currentPartInfo.BaseStudioItemNo);
                    if (currentPartInfo is not null)
                    {
                        result = currentPartInfo.LDrawItemNo.ToLower();
                    }
                }
            }

            return Path.GetFileNameWithoutExtension(result);
        }

        /// <summary>
        /// Never queues a read, so IsPhysicsForModelLoaded must trigger loading first. Returns null
        /// only for a null name; otherwise it returns the first hit from the default, custom and
        /// loaded-file databases, or a new empty list.
        /// </summary>
        public List<TPhysics> GetPhysicsListForModel(string modelFileName)
        {
            if (modelFileName == null)
                return null;

            var modelId = GetBaseModelIdForModelFileName(modelFileName);

            List<TPhysics> physicsList = null;

            // The search order sets precedence: a default-database entry hides a custom one with
            // the same id.
            lock (this)
            {
                physicsList = _defaultDatabase.GetPhysicsListForModel(modelId);

                if (physicsList == null)
                    physicsList = _customDatabase.GetPhysicsListForModel(modelId);

                if (physicsList == null)
                    physicsList = _loadedFileCustomDatabase.GetPhysicsListForModel(modelId);
            }

            if (physicsList == null)
                physicsList = new List<TPhysics>();

            return physicsList;
        }

        /// <summary>
        /// Returns true when there is nothing to wait for: a null name, physics already in the
        /// default or custom database, or no file known in any map. Returns false while a read is
        /// pending. For an unloaded id, the first call picks its file from the home/update map,
        /// then the official map, then the custom map. It queues that file and adds the id to the
        /// in-queue set.
        /// </summary>
        public bool IsPhysicsForModelLoaded(string modelFileName)
        {
            lock (this)
            {
                if (modelFileName == null)
                    return true;

                var modelId = GetBaseModelIdForModelFileName(modelFileName);

                var physicsList = _defaultDatabase.GetPhysicsListForModel(modelId);

                if (physicsList is not null)
                {
                    return true;
                }

                physicsList = _customDatabase.GetPhysicsListForModel(modelId);

                if (physicsList is not null)
                {
                    return true;
                }

                // The id is already queued, so this reports not loaded without queuing a second
                // read.
                if (_modelIdSetInReaderQueue.Contains(modelId))
                {
                    return false;
                }

                // Home and update-folder files take priority over official and custom files with
                // the same id.
                if (_modelIdToPathMap.TryGetValue(modelId, out string path))
                {
                    _modelIdSetInReaderQueue.Add(modelId);

                    _defaultDatabase.LoadPhysicsForModel(path, modelId, list =>
                    {
                        // The callback runs on the reader thread, so it takes the lock too.
                        lock (this) _modelIdSetInReaderQueue.Remove(modelId);
                    });

                    return false;
                }

                // Official files are read into the default database, just like home-folder files.
                if (_officialIdToPathMap.TryGetValue(modelId, out string officialPath))
                {
                    _modelIdSetInReaderQueue.Add(modelId);

                    _defaultDatabase.LoadPhysicsForModel(officialPath, modelId, list =>
                    {
                        lock (this) _modelIdSetInReaderQueue.Remove(modelId);
                    });

                    return false;
                }

                // Custom files load into the custom database, which lookups check after the
                // default one.
                if (_customModelIdToPathMap.TryGetValue(modelId, out path))
                {
                    _modelIdSetInReaderQueue.Add(modelId);

                    _customDatabase.LoadPhysicsForModel(path, modelId, list =>
                    {
                        lock (this) _modelIdSetInReaderQueue.Remove(modelId);
                    });

                    return false;
                }

                var loadedFileCustomPhysicsList = _loadedFileCustomDatabase?.GetPhysicsListForModel(modelId);
                // No file is known for this id anywhere, so the caller is told there is nothing to
                // wait for.
                return true;
            }
        }

        /// <summary>
        /// Clears only the home/update map before rebuilding it; the official and custom maps keep
        /// their earlier entries. Base-folder files are added with Add, so two files whose ids
        /// match after lower-casing throw. Update folders are written with the indexer, so the last
        /// folder in GetSortedNewPartsSubFolders order overrides earlier folders and the base
        /// folder.
        /// </summary>
        protected void InitializeModelIdToPathMap(string physicsDirectoryName, string physicsExtensionName, string customPhysicsDirectoryPath, string officialPhysicsDirectoryPath)
        {
            _modelIdToPathMap.Clear();

            var directory = Path.Combine(_lDrawHomeDirectory, physicsDirectoryName);

            if(_fileSystemService.DirectoryExists(directory))
            {
                foreach (var file in _fileSystemService.EnumerateFiles(directory))
                {
                    // EndsWith here is case-sensitive, so a file ending in ".COL" does not match
                    // ".col".
                    if (file.EndsWith(physicsExtensionName))
                    {
                        // Converts backslashes to forward slashes and trims the path before the
                        // file name is extracted and stored.
                        var path = file.Replace("\\", "/").Trim();
                        var modelFileName = LDrawPathLibrary.extractFileNameFromPath(path);

                        _modelIdToPathMap.Add(GetModelIdForModelFileName(modelFileName), path);
                    }
                }
            }

            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                var newPartsSubFolders = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();

                foreach(var folder in newPartsSubFolders)
                {
                    var updateDirectory = Path.Combine(folder, physicsDirectoryName);
                    if (_fileSystemService.DirectoryExists(updateDirectory))
                    {
                        foreach(var file in _fileSystemService.EnumerateFiles(updateDirectory))
                        {
                            if (file.EndsWith(physicsExtensionName))
                            {
                                var modelFileName = LDrawPathLibrary.extractFileNameFromPath(file.Replace("\\", "/").Trim());

                                _modelIdToPathMap[GetModelIdForModelFileName(modelFileName)] = file.Replace("\\", "/").Trim();
                            }
                        }
                    }
                }
            }

            // As the last step, the custom and official folders are scanned into their own maps.
            LoadPhysicsFromPath(physicsExtensionName, customPhysicsDirectoryPath, officialPhysicsDirectoryPath);
        }

        /// <summary>
        /// Scans the custom folder first, then the official folder only when its path is non-null.
        /// </summary>
        protected void LoadPhysicsFromPath(string physicsExtensionName, string customPhysicsDirectoryPath, string officialPhysicsDirectoryPath)
        {
            LoadPhysics(customPhysicsDirectoryPath, physicsExtensionName, _customModelIdToPathMap);

            if (officialPhysicsDirectoryPath is not null)
            {
                LoadPhysics(officialPhysicsDirectoryPath, physicsExtensionName, _officialIdToPathMap);
            }
        }

        /// <summary>
        /// Uses System.IO directly rather than the file-system service, and a missing folder adds
        /// nothing. Only the folder's top level is scanned. TryAdd keeps the first path seen for
        /// each id, so a rescan never replaces an existing entry.
        /// </summary>
        protected void LoadPhysics(string customPhysicsDirectoryPath, string physicsExtensionName, Dictionary<string, string> physicsDictionary)
        {
            if (!Directory.Exists(customPhysicsDirectoryPath))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(customPhysicsDirectoryPath))
            {
                if (file.EndsWith(physicsExtensionName))
                {
                    var streamFile = file.Replace("\\", "/").Trim();
                    var modelFileName = LDrawPathLibrary.extractFileNameFromPath(streamFile).ToLower();

                    // skip hidden dot files
                    if (modelFileName.StartsWith("."))
                    {
                        continue;
                    }

                    // The id is the lower-case name without its extension, the same key form
                    // InitializeModelIdToPathMap builds.
                    var modelId = GetModelIdForModelFileName(modelFileName);

                    physicsDictionary.TryAdd(modelId, streamFile);
                }
            }
        }

        /// <summary>
        /// Empties the three databases but keeps the path maps, so later IsPhysicsForModelLoaded
        /// calls queue the reads again on demand.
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

        /// <summary>
        /// Adds file-embedded physics to the database that GetPhysicsListForModel checks last, so
        /// these entries never hide default or custom ones.
        /// </summary>
        public void UpdateLoadedFileCustomPhysics(Dictionary<string, TFile> customPhysicsDic)
        {
            lock (this)
            {
                _loadedFileCustomDatabase.LoadPhysicsForModel(customPhysicsDic);
            }
        }
    }
}
