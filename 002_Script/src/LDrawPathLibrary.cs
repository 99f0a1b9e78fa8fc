/*
 * Resolves LDraw part names to file paths, using tab-separated index files in the LDraw home and
 * new-parts directories plus the custom, official and red-data part sources. initFromLocal clears
 * the maps and reloads them in a fixed order. Both the constructor and the LibraryMode setter run
 * it, so the mode decides which index files are read. getPartPath tries the resolution-specific
 * map, then the main or LOD1 map, custom parts, the official loader and the red-data map, and
 * returns the first hit. The Generate methods scan new-parts subfolders and write the index files
 * that those loaders parse on a later reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PartnerTool.OfficialBricks;
using PartnerTool.RedData;
using Script.FeatureManagement;
using Script.Profiling;
using Script.Supports;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Unity.Profiling;
using UnityEngine;
using Zenject;
using StudioPath = Script.Supports.StudioPath;

public class LDrawPathLibrary
{
    /// <summary>
    /// Of these values, the shown parsing and scanning code produces only Parts, Parts_S and P.
    /// getPathType returns None when a name is in neither type map.
    /// </summary>
    public enum PathType
    {
        None,
        Parts,
        P,
        Parts_S,
        DefaultType,
        CUSTOM,
        CUSTOM_SPACE,
        CUSTOM_PRIMITIVE,
    }

    /// <summary>
    /// Makes the check-and-create in Instance happen as one step, so concurrent first calls do not
    /// interleave.
    /// </summary>
    static readonly object syncRoot = new object();

    static readonly ProfilerMarker s_ExtractFileNameFromPathMarker =
        new ProfilerMarker("LDrawPathLibrary.ExtractFileNameFromPath");

    static readonly ProfilerMarker s_GetPartPathInCurrentDirectoryMarker =
        new ProfilerMarker("LDrawPathLibrary.GetPartPathInCurrentDirectory");

    static readonly ProfilerMarker s_GetPartPathInSubmodelPaletteDataDirectoryMarker =
        new ProfilerMarker("LDrawPathLibrary.GetPartPathInSubmodelPaletteDataDirectory");

    static readonly ProfilerMarker s_GetPartPathMarker =
        new ProfilerMarker("LDrawPathLibrary.GetPartPath");

    static readonly ProfilerMarker s_GetPartPathDictLookupMarker =
        new ProfilerMarker("GetPartPath Dict Lookup");

    static readonly ProfilerMarker s_PartPathNameToLowerMarker =
        new ProfilerMarker("PartName ToLower");

    static readonly ProfilerMarker s_PartPathConcatMarker =
        new ProfilerMarker("PartPath Concatenation");

    static readonly ProfilerMarker s_ProfilerMarkerInitFromLocal =
        new ProfilerMarker("LDrawPathLibrary.InitFromLocal");

    /// <summary>
    /// LDrawFilenameWithResolutionFromPath tries these folder names in this order. It wraps each in
    /// slashes, so "/4/" cannot match inside "/48/".
    /// </summary>
    static readonly string[] s_ResolutionSubPaths = new string[] { "4", "8", "48" };

    /// <summary>
    /// The constructor assigns this at its end, so the first construction (by the container or by
    /// Instance) becomes the shared object. A later construction replaces it.
    /// </summary>
    static LDrawPathLibrary _instance;
    private readonly CustomPartsManager _customPartsManager;
    private readonly string _lDrawHomeDirectory;
    private readonly string _newPartsDirectory;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
    
    /// <summary>
    /// Keys are the path from the resolution folder onward, such as "48/box.dat", with "s/" in
    /// front for subpart files. Values are full paths. getPartPath checks this map first, using the
    /// name exactly as given.
    /// </summary>
    Dictionary<string, string> _specifiedResolutionLDrawFilenameToPathMap = new Dictionary<string, string>();

    private Dictionary<string, string> customNameToPathMap = new Dictionary<string, string>();

    public Dictionary<string, LDrawPathLibrary.PathType> customNameToPathTypeMap =
        new Dictionary<string, LDrawPathLibrary.PathType>();

    private Dictionary<string, DateTime> customNameToLastModifiedTime =
        new Dictionary<string, DateTime>();

    private Dictionary<string, DateTime> _redDataNameToLastModifiedTime =
        new Dictionary<string, DateTime>();
    private Dictionary<string, string> _redDataNameToPathMap =
        new Dictionary<string, string>();

    private readonly IRedDataPartsLoader _redDataPartsLoader;
    private readonly IOfficialPartsLoader _officialPartsLoader;

    /// <summary>
    /// Maps a part name to a full path, read from cachedLibraryPath{postfix}.txt for the current
    /// mode. The new-parts directory loads second, so its entries overwrite home-directory entries
    /// with the same name.
    /// </summary>
    private Dictionary<string, string> nameToPathMap = new Dictionary<string, string>();
    private Dictionary<string, string> nameToPathMap_LOD1 = new Dictionary<string, string>();
    /// <summary>
    /// Holds paths exactly as written in the render index files, not combined with a root
    /// directory, unlike the main and LOD1 maps.
    /// </summary>
    private Dictionary<string, string> nameToPathMap_Render = new Dictionary<string, string>();

    private Dictionary<string, LDrawPathLibrary.PathType> nameToPathTypeMap =
        new Dictionary<string, LDrawPathLibrary.PathType>();

    /// <summary>
    /// The default of 4 selects the "_2" index postfix and the "h" LOD1 index.
    /// </summary>
    int libraryMode = 4;

    private IFeatureFlags _featureFlags;


    /// <summary>
    /// The constructor reads every index file through initFromLocal, so the feature flags and path
    /// objects must already be usable. The two loaders are optional injections and may be null.
    /// </summary>
    public LDrawPathLibrary(
        CustomPartsManager customPartsManager,
        [Inject(Optional = true)] IRedDataPartsLoader redDataPartsLoader,
        [Inject(Optional = true)] IOfficialPartsLoader officialPartsLoader,
        StudioPath.LDrawHomeDirectory lDrawHomeDirectory,
        StudioPath.NewPartsDirectory newPartsDirectory,
        INewPartsUpdatePathList newPartsUpdatePathList,
        IFeatureFlags featureFlags)
    {
        _customPartsManager = customPartsManager;
        _redDataPartsLoader = redDataPartsLoader;
        _officialPartsLoader = officialPartsLoader;

        _lDrawHomeDirectory = lDrawHomeDirectory.Path;
        _newPartsDirectory = newPartsDirectory.Path;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _featureFlags = featureFlags;
        initFromLocal();
        _instance = this;
    }

    /// <summary>
    /// Reads cachedLibraryPath_0, _1 and _2 from both directories whatever the current mode is. The
    /// new-parts directory comes second, so its entries overwrite equal keys from the home
    /// directory.
    /// </summary>
    private void InitializeSpecifiedResolutionLDrawFileToPathMap()
    {
        var directories = new string[] { _lDrawHomeDirectory, _newPartsDirectory };
        foreach (var dir in directories)
        {
            for (int i = 0; i <= 2; i++)
            {
                var filePath = Path.Combine( dir,  $"cachedLibraryPath_{i}.txt");
                if(File.Exists(filePath))
                    UpdateSpecifiedResolutionLDrawFileMapping(filePath, dir);
            }
        }
    }

    /// <summary>
    /// Keeps only lines whose second column contains a resolution folder. For example, the line
    /// "box.dat\tp/48/box.dat\tP" gives the key "48/box.dat", mapped to the folder combined with
    /// "p/48/box.dat". Lines with fewer than two columns are skipped.
    /// </summary>
    void UpdateSpecifiedResolutionLDrawFileMapping(string pathLibraryFile, string lDrawPartsSourceFolder)
    {
        var tokens = File.ReadAllLines(pathLibraryFile, Encoding.UTF8);

        if (tokens.Length == 0) return;
        
        foreach(var token in tokens)
        {
            var splits = token.Split('\t');
            if(splits.Length >= 2)
            {
                var path = splits[1];
                if (LDrawFilenameWithResolutionFromPath(path, out var fileNameWithResolution))
                {
                    var value = Path.Combine(lDrawPartsSourceFolder, path);
                    _specifiedResolutionLDrawFilenameToPathMap[fileNameWithResolution] = value;
                }
            }
        }
    }

    public static LDrawPathLibrary Instance
    {
        get
        {
            lock (syncRoot)
            {
                // The new object is not stored here. The constructor assigns _instance itself, so
                // later calls return that object.
                return _instance ?? new LDrawPathLibrary(CustomPartsManager.Instance
                    ,ProjectContext.Instance.Container.TryResolve<IRedDataPartsLoader>()
                    ,ProjectContext.Instance.Container.TryResolve<IOfficialPartsLoader>()
                    ,StudioPathBase<StudioPath.LDrawHomeDirectory>.Instance
                    ,StudioPathBase<StudioPath.NewPartsDirectory>.Instance
                    ,NewPartsUpdatePathList.Instance
                    ,ProjectContext.Instance.Container.Resolve<IFeatureFlags>());
            }
        }
    }

    public int LibraryMode
    {
        get { return libraryMode; }
        // Assigning a different mode reloads all maps through initFromLocal. Assigning the current
        // value does nothing.
        set
        {
            if (libraryMode != value)
            {
                libraryMode = value;
                initFromLocal();
            }
        }
    }

    /// <summary>
    /// The folder searched by getPartPathInCurrentDirectory. While it is null, that search returns
    /// null at once.
    /// </summary>
    public string CurrentOpenDirectoryPath { get; set; }

    /// <summary>
    /// Modes 0–1 give "_0" and 2–3 give "_1". Every other value, including negative values and the
    /// default 4, gives "_2".
    /// </summary>
    string GetLODPostfix()
    {
        switch (libraryMode)
        {
            case 0:
            case 1:
                return "_0";
            case 2:
            case 3:
                return "_1";
            default:
                return "_2";
        }
    }

    /// <summary>
    /// Clears the maps and then refills them in order; each later source only adds or overwrites
    /// entries. customNameToPathTypeMap is not cleared here, but LoadCustomParts clears it. The
    /// red-data maps are cleared only while that flag is on. The resolution-specific map is built
    /// last.
    /// </summary>
    public void initFromLocal()
    {
        using (s_ProfilerMarkerInitFromLocal.Auto())
        {
            nameToPathMap.Clear();
            nameToPathMap_LOD1.Clear();
            nameToPathMap_Render.Clear();
            nameToPathTypeMap.Clear();
            customNameToPathMap.Clear();
            customNameToLastModifiedTime.Clear();
            _specifiedResolutionLDrawFilenameToPathMap.Clear();
            
            if (_featureFlags.GetFlag(OptionalFeature.RedDataParts))
            {
                _redDataNameToPathMap.Clear();
                _redDataNameToLastModifiedTime.Clear();
            }


            var cachedLibraryPath = Path.Combine(_lDrawHomeDirectory, $"cachedLibraryPath{GetLODPostfix()}.txt");
            loadCachedLdrawPathLibrary(cachedLibraryPath, _lDrawHomeDirectory);

            // Loading new-parts after the home directory lets new-parts paths overwrite home paths
            // for the same name.
            cachedLibraryPath = Path.Combine(_newPartsDirectory, $"cachedLibraryPath{GetLODPostfix()}.txt");
            loadCachedLdrawPathLibrary(cachedLibraryPath, _newPartsDirectory);

            // Only a failure for the home directory is logged. The result for the new-parts
            // directory is ignored.
            if (!LoadIndexForLOD1(_lDrawHomeDirectory))
            {
                Debug.LogException(new Exception("Failed to load index LOD1: " + _lDrawHomeDirectory));
            }

            LoadIndexForLOD1(_newPartsDirectory);

            if (!LoadIndexForRender())
            {
                Debug.LogException(new Exception("Failed to load index For Render"));
            }

            LoadCustomParts();

            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette))
            {
                LoadOfficialParts();
            }

            if (_featureFlags.GetFlag(OptionalFeature.RedDataParts))
            {
                LoadRedDataParts();
            }
            
            InitializeSpecifiedResolutionLDrawFileToPathMap();
        }
    }

    /// <summary>
    /// Always reads cachedLibraryPath_2 from both directories, whatever the mode. Each file's loop
    /// starts at its second line, so the first line is never added. If parsing throws, the map is
    /// emptied and false returned. Otherwise the result is true only when at least one entry was
    /// read. The map is not cleared at the start; initFromLocal clears it.
    /// </summary>
    public bool LoadIndexForRender()
    {
        List<string> indexFilePathList = new List<string>();
        indexFilePathList.Add(Path.Combine(_lDrawHomeDirectory, "cachedLibraryPath_2.txt"));
        indexFilePathList.Add(Path.Combine(_newPartsDirectory, "cachedLibraryPath_2.txt"));
        foreach (var indexFilePath in indexFilePathList)
        {
            if (File.Exists(indexFilePath))
            {
                string[] tokens = File.ReadAllLines(indexFilePath, Encoding.UTF8);
                if (tokens.Length == 0)
                    continue;
                string firstLine = tokens[0].Trim();
                try
                {
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        var split = tokens[i].Split('\t');
                        if (split.Length >= 2)
                        {
                            string name = split[0];
                            string path = split[1];
                            nameToPathMap_Render[name] = path;
                        }
                    }
                }
                catch (Exception)
                {
                    nameToPathMap_Render.Clear();
                    return false;
                }
            }
        }

        return nameToPathMap_Render.Count != 0;
    }

    /// <summary>
    /// Adds entries to the LOD1 map without clearing it first. A line without a tab
    /// throws, the catch returns false, and entries read before that line remain.
    /// </summary>
    public bool LoadIndexForLOD1(string rootPath)
    {
        // Mode 4 or higher reads the "h" index, which GenerateIndexForNewPartsFolder_LOD1 writes
        // from "p" folders. Lower modes read the "l" index, which comes from "p/4".
        string extension = libraryMode >= 4 ? "h" : "l";
        string lodIndexFile = Path.Combine(rootPath, $"cachedLibraryPath_LOD1{extension}.txt");

        if (!FileSystemService.Instance.FileExists(lodIndexFile))
            return false;
        string[] tokens = File.ReadAllLines(lodIndexFile);
        try
        {
            foreach (var token in tokens)
            {
                if (string.IsNullOrEmpty(token.Trim()))
                    continue;
                string[] splits = token.Split('\t');
                // The second column is trimmed before it is combined with the root. The first
                // column is used as the key unchanged.
                nameToPathMap_LOD1[splits[0]] = Path.Combine(rootPath, splits[1].Trim());
            }
        }
        catch
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Writes two LOD1 index files. Pass 3 collects "p/4" files into the "l" file and pass 4
    /// collects "p" files into the "h" file, matching the suffix LoadIndexForLOD1 chooses. Folders
    /// are visited in sorted order and the indexer overwrites, so the last folder holding a name
    /// wins. Each line is "name\trelative path" with no type column.
    /// </summary>
    public void GenerateIndexForNewPartsFolder_LOD1()
    {
        //partName =>(xxxx/p/name)
        var fileSystem = FileSystemService.Instance;
        {
            var extension = "";
            for (int i = 3; i <= 4; i++)
            {
                if (i < 4)
                {
                    extension = "p/4";
                }
                else
                {
                    extension = "p";
                }


                var dictionary = new Dictionary<string, string>();
                foreach (var newPartsSubFolder in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                {
                    var subFolder = Path.Combine(newPartsSubFolder, extension);
                    if (fileSystem.DirectoryExists(subFolder))
                    {
                        foreach (var file in fileSystem.EnumerateFiles(subFolder))
                        {
                            // For example, ".../p/4/box.dat" gives the key "box.dat", and the
                            // value is that file's path relative to the new-parts directory.
                            var key = extractFileNameFromPath(file.Replace("\\", "/").Trim());
                            dictionary[key] = Path.GetRelativePath(_newPartsDirectory, file);
                        }
                    }
                }

                string extension2 = i >= 4 ? "h" : "l"; //保存文件
                var indexFilePath = Path.Combine(_newPartsDirectory, $"cachedLibraryPath_LOD1{extension2}.txt");
                var stringBuilder = new StringBuilder();

                foreach (var key in dictionary.Keys)
                {
                    stringBuilder.Append(key + "\t" + dictionary[key] + "\n");
                }

                File.WriteAllText(indexFilePath, stringBuilder.ToString(), Encoding.UTF8);
            }
        }
    }

    /// <summary>
    /// Writes cachedLibraryPath_0, _1 and _2 in the new-parts directory. initFromLocal loads one of
    /// these by postfix, and the resolution map reads all three.
    /// </summary>
    public void GenerateIndexForNewPartsFolder()
    {
        for (int i = 0; i < 3; i++)
        {
            GenerateIndexForNewPartsFolder(i);
        }
    }
    private void GenerateIndexForNewPartsFolder(int lod)
    {
        var fileSystem = FileSystemService.Instance;
        string key = "";
        string subFolder;
        string newPartPath = Path.Combine(_newPartsDirectory, $"cachedLibraryPath_{lod}.txt");
        Dictionary<string, string> newLibrary = new Dictionary<string, string>();
        Dictionary<string, LDrawPathLibrary.PathType> newLibraryTypes =
            new Dictionary<string, LDrawPathLibrary.PathType>();

        // The folder list is reversed and the first match wins (see ContainsKey below), so the
        // last folder in sorted order takes priority for a name.
        var newPartsSubFolders = new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());
        newPartsSubFolders.Reverse();
        List<string> extensions = new List<string>();
        // Within a folder, list order decides which copy is kept. Level 2 puts "p/48" before "p".
        // Level 1 puts "p" before "p/48". Level 0 tries "p/8", then "p", then "p/48". So for level
        // 2, a name present in both "p/48" and "p" keeps the "p/48" path.
        if (lod == 2)
        {
            extensions.Add("p/48");
            extensions.Add("p");
            extensions.Add("UnOfficial/p/48");
            extensions.Add("UnOfficial/p");
            extensions.Add("parts/s/48");
            extensions.Add("parts/s");
            extensions.Add("parts");
            extensions.Add("UnOfficial/parts/s/48");
            extensions.Add("UnOfficial/parts/s");
            extensions.Add("UnOfficial/parts");
            extensions.Add("LEGO");
        }
        else if (lod == 1)
        {
            extensions.Add("p");
            extensions.Add("p/48");
            extensions.Add("UnOfficial/p");
            extensions.Add("UnOfficial/p/48");
            extensions.Add("parts/s");
            extensions.Add("parts/s/48");
            extensions.Add("parts");
            extensions.Add("UnOfficial/parts/s");
            extensions.Add("UnOfficial/parts/s/48");
            extensions.Add("UnOfficial/parts");
            extensions.Add("LEGO");
        }
        else
        {
            extensions.Add("p/8");
            extensions.Add("p");
            extensions.Add("p/48");
            extensions.Add("UnOfficial/p/8");
            extensions.Add("UnOfficial/p");
            extensions.Add("UnOfficial/p/48");
            extensions.Add("parts/s");
            extensions.Add("parts/s/48");
            extensions.Add("parts");
            extensions.Add("UnOfficial/parts/s");
            extensions.Add("UnOfficial/parts/s/48");
            extensions.Add("UnOfficial/parts");
            extensions.Add("LEGO");
        }

        foreach (var newPartsSubFolder in newPartsSubFolders)
        {
            for (var i = 0; i < extensions.Count; i++)
            {
                subFolder = Path.Combine(newPartsSubFolder, extensions[i].Replace("\\", "/"));
                subFolder = subFolder.Replace("\\", "/"); //修正路径分割符
                if (fileSystem.DirectoryExists(subFolder))
                {
                    foreach (var file in fileSystem.EnumerateFiles(subFolder))
                    {
                        key = extractFileNameFromPath(file.Replace("\\", "/").Trim());
                        if (!newLibrary.ContainsKey(key))
                        {
                            newLibrary.Add(key, Path.GetRelativePath(_newPartsDirectory, file).Replace("\\", "/").Trim());
                            LDrawPathLibrary.PathType pathType = LDrawPathLibrary.PathType.None;
                            // The type comes from the folder suffix. "/s" or "/s/48" gives Parts_S
                            // and "/parts" gives Parts. Everything else, including the "p" folders
                            // and "LEGO", gives P.
                            if (subFolder.EndsWith("/s") || subFolder.EndsWith("/s/48"))
                            {
                                pathType = LDrawPathLibrary.PathType.Parts_S;
                            }
                            else if (subFolder.EndsWith("/parts"))
                            {
                                pathType = LDrawPathLibrary.PathType.Parts;
                            }
                            else
                            {
                                pathType = LDrawPathLibrary.PathType.P;
                            }

                            newLibraryTypes.Add(key, pathType);
                        }
                    }
                }
            }
        }


        var stringBuilder = new StringBuilder();

        foreach (var key2 in newLibrary.Keys)
        {
            // Writes three tab-separated columns, the layout loadCachedLdrawPathLibrary requires.
            // ToString writes the type as "Parts_S", "Parts" or "P", which that parser maps back.
            stringBuilder.Append(key2 + "\t" + newLibrary[key2] + "\t" + newLibraryTypes[key2].ToString() + "\n");
        }

        Directory.CreateDirectory(StudioPathBase<StudioPath.CachedApplicationDataDirectory>.Instance.Path);
        File.WriteAllText(newPartPath, stringBuilder.ToString(), Encoding.UTF8);

    }


    /// <summary>
    /// A missing or empty file logs a warning and leaves the maps as they are. A line with fewer
    /// than three columns is logged and skipped, and the remaining lines still load. Keys are
    /// stored as written in the file, while getPartPath looks them up in lowercase.
    /// </summary>
    private void loadCachedLdrawPathLibrary(string cachedFilePath, string rootFolderPath)
    {
        void LogLineException(string line, string context)
        {
            // The path in the log message is made relative to Application.dataPath.
            string relativePath = Path.GetRelativePath(UnityEngine.Application.dataPath, cachedFilePath);
            Debug.LogException(new Exception($"Error parsing {context} from line: {line}\n in file: {relativePath}"));
        }

        if (!File.Exists(cachedFilePath))
        {
            Debug.LogWarning($"Failed to load cached LDraw path library at {cachedFilePath} because it does not exist.");
            return;
        }

        string[] tokens = File.ReadAllLines(cachedFilePath, Encoding.UTF8);
        if (tokens.Length == 0)
        {
            Debug.LogWarning($"Failed to load cached LDraw path library at {cachedFilePath} because it is empty.");
            return;
        }


        for (int i = 0; i < tokens.Length; i++)
        {
            var line = tokens[i];
            string[] split = line.Split('\t');
            if (split.Length < 3)
            {
                LogLineException(line, "token");
                continue;
            }

            var partName = split[0];
            string partPath = split[1];
            string fullPartPath = Path.Combine(rootFolderPath, partPath);
            nameToPathMap[partName] = fullPartPath;
            PathType partPathType = PathType.None;
            string pathType = split[2];
            // Only "Parts_S" and "Parts" are matched exactly. Any other text, including "None",
            // becomes P.
            if (pathType.Equals("Parts_S"))
            {
                partPathType = PathType.Parts_S;
            }
            else if (pathType.Equals("Parts"))
            {
                partPathType = PathType.Parts;
            }
            else
            {
                partPathType = PathType.P;
            }

            nameToPathTypeMap[partName] = partPathType;
        }
    }


    /// <summary>
    /// Returns a path only when the file exists. For example, with "/" as separator, "models" and
    /// "a.ldr" become "models/a.ldr", and "models/" is used without adding a second separator.
    /// </summary>
    public string getPartPathInCurrentDirectory(string partName)
    {
        using (s_GetPartPathInCurrentDirectoryMarker.Auto())
        {
            if (CurrentOpenDirectoryPath == null)
                return null;

            string combinedPath;

            using (s_PartPathConcatMarker.Auto())
            {
                combinedPath = CurrentOpenDirectoryPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? (CurrentOpenDirectoryPath + partName) : (CurrentOpenDirectoryPath + System.IO.Path.DirectorySeparatorChar + partName);
            }

            using (SharedProfilerMarkers.FileIOMarker.Auto())
            {
                if (!File.Exists(combinedPath))
                    return null;
            }

            return combinedPath;
        }
    }

    /// <summary>
    /// Joins the two strings directly with no separator added, so the directory string must already
    /// end with one. Returns null when the file does not exist.
    /// </summary>
    public string getPartPathInSubmodelPaletteDataDirectory(string partName)
    {
        using (s_GetPartPathInSubmodelPaletteDataDirectoryMarker.Auto())
        {
            string combinedPath;

            using (s_PartPathConcatMarker.Auto())
            {
                combinedPath = StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + partName;
            }

            using (SharedProfilerMarkers.FileIOMarker.Auto())
            {
                if (!File.Exists(combinedPath))
                    return null;
            }

            return combinedPath;
        }
    }


    //如果名字中包含/那么就说明是相对路径
    public string getPartPath(string partName, bool isLOD1 = false)
    {
        // Lookup order is: the resolution map with the name unchanged; then, with the extracted
        // lowercase file name, the main map (or the LOD1 map when isLOD1 is set), custom parts,
        // the official loader and the red-data map. For example, "parts/3001.DAT" is searched as
        // "3001.dat". isLOD1 only chooses between the main and LOD1 maps. Returns null when every
        // source misses.
        using (s_GetPartPathMarker.Auto())
        {
            if (_specifiedResolutionLDrawFilenameToPathMap.TryGetValue(partName, out var path))
                return path;
            
            string fileName = extractFileNameFromPath(partName);
            string partNameLowercase;
            using (s_PartPathNameToLowerMarker.Auto())
            {
                partNameLowercase  = fileName.ToLower();
            }

            string rt;
            using (s_GetPartPathDictLookupMarker.Auto())
            {
                if (!isLOD1)
                {
                    if (nameToPathMap.TryGetValue(partNameLowercase, out rt))
                        return rt;
                }
                else
                {
                    if (nameToPathMap_LOD1.TryGetValue(partNameLowercase, out rt))
                        return rt;
                }

                if (customNameToPathMap.TryGetValue(partNameLowercase, out rt))
                    return rt;

                if (_officialPartsLoader != null && _officialPartsLoader.TryGetPathValue(partNameLowercase, out rt))
                    return rt;

                if (_redDataNameToPathMap != null && _redDataNameToPathMap.TryGetValue(partNameLowercase, out rt))
                    return rt;
            }

            return null;
        }
    }

    //如果名字中包含/那么就说明是相对路径
    public string getPartPathForRender(string partName)
    {
        // The extracted name is not lowercased here, so its case must match the render index file.
        string fileName = extractFileNameFromPath(partName);
        if (nameToPathMap_Render.TryGetValue(fileName, out string rt))
            return rt;
        return null;
    }

    /// <summary>
    /// Keeps a final "s/" folder as part of the name and drops "48/" directly after it. Otherwise
    /// returns the text after the last '/'. For example, "parts/s/48/abc.dat" is found at index 6,
    /// becomes "s/48/abc.dat", and returns "s/abc.dat". "p/4/box.dat" has no "s/" and returns
    /// "box.dat".
    /// </summary>
    public static string extractFileNameFromPath(string filePath)
    {
        using (s_ExtractFileNameFromPathMarker.Auto())
        {
            int indexOf;
            indexOf = filePath.LastIndexOf("s/");
            if (indexOf == 0)
            {
                filePath = filePath.Substring(indexOf);
                if (filePath.StartsWith("s/48/"))
                    filePath = "s/" + filePath.Substring(5);
                return filePath;
            }
            else if (indexOf > 0 && filePath.Substring(indexOf - 1).StartsWith("/"))
            {
                filePath = filePath.Substring(indexOf);
                if (filePath.StartsWith("s/48/"))
                    filePath = "s/" + filePath.Substring(5);
                return filePath;
            }

            indexOf = filePath.LastIndexOf('/');
            if (indexOf == -1)
            {
                return filePath;
            }

            // A lone "/" is returned unchanged, not as an empty string.
            if (indexOf == 0 && filePath.Length == 1)
            {
                return filePath;
            }

            return filePath.Substring(indexOf + 1);
        }
    }
        
    /// <summary>
    /// Returns false and an empty string when no resolution folder with slashes on both sides is
    /// found. A path starting with "48/" does not match, because it has no leading slash.
    /// </summary>
    public static bool LDrawFilenameWithResolutionFromPath(string filePath, out string lDrawFilenameWithResolution)
    {
        lDrawFilenameWithResolution = string.Empty;
        foreach (var subPath in s_ResolutionSubPaths)
        {
            var subPathIndex = filePath.IndexOf($"/{subPath}/");
            if (subPathIndex != -1)
            {
                // A "/s/" directly before the folder marks a subpart and adds "s/" to the result.
                // For example, in "parts/s/48/x.dat" the "/48/" is at index 7, and Substring(5)
                // starts with "/s/", so the result is "s/48/x.dat". "p/48/box.dat" matches at
                // index 1 and gives "48/box.dat".
                bool serviceFile = subPathIndex > 2 && filePath.Substring(subPathIndex - 2).StartsWith("/s/");
                var filename = filePath.Substring(subPathIndex + 1);
                lDrawFilenameWithResolution = serviceFile ? ("s/" + filename) : filename;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the indexed types first, then the custom types, with the extracted lowercase name.
    /// Returns None when neither map has the name.
    /// </summary>
    public LDrawPathLibrary.PathType getPathType(string partName)
    {
        string partNameLowercase = extractFileNameFromPath(partName).ToLower();
        PathType rt;
        if (nameToPathTypeMap.TryGetValue(partNameLowercase, out rt))
            return rt;
        if (customNameToPathTypeMap.TryGetValue(partNameLowercase, out rt))
            return rt;
        return PathType.None;
    }


    #region customPath

    /// <summary>
    /// Rescans the custom folders into new dictionaries and leaves the loaded maps untouched.
    /// Returns true when the count differs, when any name maps to a different path, or when any
    /// write time differs. Path types are not compared.
    /// </summary>
    public bool IsCustomPartsUpdated()
    {

        Dictionary<string, string> customNameToPathMapReference = new Dictionary<string, string>();
        Dictionary<string, LDrawPathLibrary.PathType> customNameToPathTypeMapReference =
            new Dictionary<string, LDrawPathLibrary.PathType>();

        Dictionary<string, DateTime> customNameToLastModifiedTimeReference = new Dictionary<string, DateTime>();

        _LoadCustomParts(customNameToPathMapReference, customNameToLastModifiedTimeReference,
            customNameToPathTypeMapReference);
        if (customNameToPathMapReference.Count != customNameToPathMap.Count)
            return true;
        foreach (var item in customNameToPathMapReference)
        {
            if (!customNameToPathMap.TryGetValue(item.Key, out var Iv))
                return true;
            if (item.Value != Iv)
                return true;
        }

        foreach (var item in customNameToLastModifiedTimeReference)
        {
            DateTime iv;
            if (!customNameToLastModifiedTime.TryGetValue(item.Key, out iv))
                return true;
            if (item.Value != iv)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The parameters hide the fields of the same names, so the method fills whichever dictionaries
    /// it is given. Directory.GetFiles lists only top-level files in each folder. The first folder
    /// in the list that holds a name wins, and later duplicates are skipped. Keys are lowercased
    /// file names, and types follow the same folder-suffix rule as the index generator.
    /// </summary>
    void _LoadCustomParts(Dictionary<string, string> customNameToPathMap,
        Dictionary<string, DateTime> customNameToLastModifiedTime,
        Dictionary<string, LDrawPathLibrary.PathType> customNameToPathTypeMap)
    {

        List<string> list = new List<string>(_customPartsManager.GetCustomFolderPathList());

        for (int i = 0; i < list.Count; i++)
        {
            string subFolder = list[i].Replace("\\", "/");
            if (Directory.Exists(subFolder))
            {
                string[] files = Directory.GetFiles(subFolder);
                foreach (string file in files)
                {
                    var key = extractFileNameFromPath(file.Replace("\\", "/").Trim()).ToLower();

                    if (!customNameToPathMap.ContainsKey(key))
                    {
                        customNameToPathMap.Add(key, file.Replace("\\", "/").Trim());
                        customNameToLastModifiedTime.Add(key, File.GetLastWriteTime(file));
                        LDrawPathLibrary.PathType pathType = LDrawPathLibrary.PathType.None;
                        if (subFolder.EndsWith("/s") || subFolder.EndsWith("/s/48"))
                        {
                            pathType = LDrawPathLibrary.PathType.Parts_S;
                        }
                        else if (subFolder.EndsWith("/parts"))
                        {
                            pathType = LDrawPathLibrary.PathType.Parts;
                        }
                        else
                        {
                            pathType = LDrawPathLibrary.PathType.P;
                        }

                        customNameToPathTypeMap[key] = pathType;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Clears all three custom maps, including the public type map, before refilling them, so parts
    /// removed from disk drop out.
    /// </summary>
    public void LoadCustomParts()
    {
        customNameToPathMap.Clear();
        customNameToLastModifiedTime.Clear();
        customNameToPathTypeMap.Clear();
        _LoadCustomParts(customNameToPathMap, customNameToLastModifiedTime, customNameToPathTypeMap);
    }

    #endregion

    #region  Red Data

    /// <summary>
    /// These methods pass straight through to the optionally injected loaders. initFromLocal calls
    /// the load methods only while their feature flags are on.
    /// </summary>
    public bool IsRedDataPartsUpdated()
    {
        return _redDataPartsLoader.IsRedDataPartsUpdated();
    }
    
    public void LoadRedDataParts()
    {
        _redDataPartsLoader.LoadRedDataParts();
    }

    #endregion

    #region Official

    public void LoadOfficialParts()
    {
        _officialPartsLoader.LoadOfficialParts();
    }

    #endregion
}
