/*
 * Keeps the brick palettes the app shows, each held both in a list for display order and in a map
 * keyed by its lower-cased name. Zenject builds the object with paths, feature flags and optional
 * part services, then calls Init. Init stores the remaining services, publishes the static
 * Instance and builds the Main and Recent palettes. It then loads the contest, My Collection,
 * Custom Parts, user-file, New Parts, Red Data, official and Hidden Parts palettes. The active
 * building palette is resolved from the default palette name in preferences. Hiding and restoring
 * parts moves items between Hidden Parts and the main palette while a set of hidden file names is
 * kept in step. Adds, removals and reloads raise onPaletteDataBaseChanged, and writeFolderToLocal
 * saves changed palettes to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LEGO.IntegrationSDK.LEGOID;
using PartnerTool.OfficialBricks;
using PartnerTool.RedData;
using Script.Bucket;
using Script.PriviNex.Analytics;
using Script.FeatureManagement;
using Script.Supports;
using Studio.Application.Services;
using Studio.DataModel.Info;

using Zenject;

public class PaletteDataBase : IPaletteDatabase, IDisposable
{
    const string k_MyCollectionPaletteName = "My Collection Parts";
    public const string NewPartsPaletteFileName = "newparts.txt";
    const string k_MainPaletteName = "Main";
    const string k_RecentPaletteName = "Recent";
    const string k_EmptyPaletteName = "Empty";
    const string k_HiddenPartsPaletteName = "Hidden Parts";
    const string k_CustomPartsPaletteName = "Custom Parts";
    const string k_NewPartsPaletteName = "New Parts";
    const string k_RedDataPartsPaletteName = "Red Data Parts";
    const string k_OfficialPartsPaletteName = "LEGO Official Parts";

    BrickPalette _activeBuildingPalette;
    IFeatureFlags _featureFlags;
    BrickPalette_Factory _brickPaletteFactory;
    Bucket_Factory _bucketFactory;
    string _contestPalettesDirectoryPath;
    IFileSystemService _fileSystemService;
    readonly string _myCollectionPalettePath;
    INewPartsUpdatePathList _newPartsUpdatePathList;
    IStudioAnalyticsService _studioAnalyticsService;
    StudioPathInfoManager _studioPathInfoManager;
    ISession _session;
    /// <summary>
    /// Keys are lower-cased names, so lookups ignore case. The loaders and addPalette put each
    /// palette into both this map and m_loadedPalettes.
    /// </summary>
    Dictionary<string, BrickPalette> loadedPaletteMap;
    List<BrickPalette> m_loadedPalettes;
    readonly IOfficialPartsService _officialPartsService;
    readonly IRedDataPartsService _redDataPartsService;

    /// <summary>
    /// File names of hidden parts, filled from the Hidden Parts file and kept in step by the hide
    /// and restore methods.
    /// </summary>
    readonly HashSet<string> _hiddenPartFileNameSet = new HashSet<string>();

    /// <summary>
    /// Zenject calls this constructor and then Init, which does the loading; the constructor itself
    /// only stores paths, flags and services. The official and red-data services are optional and
    /// may be null.
    /// </summary>
    PaletteDataBase(
        string contestPalettesDirectoryPath,
        string myCollectionPalettePath,
        IFeatureFlags featureFlags,
        [Inject(Optional = true)] IOfficialPartsService officialPartsService,
        [Inject(Optional = true)] IRedDataPartsService redDataPartsService)
    {
        _contestPalettesDirectoryPath = contestPalettesDirectoryPath;
        _myCollectionPalettePath = myCollectionPalettePath;
        _redDataPartsService = redDataPartsService;
        _officialPartsService = officialPartsService;
        _featureFlags = featureFlags;
    }

    public BrickPalette MasterPalette { get; private set; }

    public BrickPalette HiddenParts { get; private set; }

    public BrickPalette Recent { get; private set; }

    public BrickPalette CustomParts { get; private set; }

    public BrickPalette RedDataParts { get; private set; }

    public BrickPalette OfficialParts { get; private set; }

    public BrickPalette NewParts { get; private set; }

    public BrickPalette MyCollection { get; private set; }

    /// <summary>
    /// Exposes the live list rather than a copy; its order is the order in which palettes were
    /// added.
    /// </summary>
    public ICollection<BrickPalette> Palettes => m_loadedPalettes;

    public static PaletteDataBase Instance { get; private set; }

    public BrickPalette ActiveBuildingPalette
    {
        get
        {
            // The cache is dropped whenever the preference names a different palette, so a
            // DefaultPalette change made elsewhere takes effect on the next read.
            if (_activeBuildingPalette == null ||
                _activeBuildingPalette.Name != Preferences.Instance.BLStudioConfig.DefaultPalette)
            {
                BrickPalette palette = GetPalette(Preferences.Instance.BLStudioConfig.DefaultPalette);
                // An unknown or empty name falls back to the main palette and writes the main
                // palette's name back, so later reads hit the cache.
                if (palette == null && MasterPalette != null)
                {
                    palette = MasterPalette;
                    Preferences.Instance.BLStudioConfig.DefaultPalette = MasterPalette.Name;
                }

                if (!palette.IsPaletteReady)
                {
                    palette.InitPalette();
                }

                // Colour mode needs coloured bricks. With none, the preference mode is switched to
                // Shape.
                if (Preferences.Instance.BLStudioConfig.BuildingPaletteMode == BuildingPaletteMode.Color && !palette.IsHavingColoredBricks)
                {
                    Preferences.Instance.BLStudioConfig.BuildingPaletteMode = BuildingPaletteMode.Shape;
                }

                _activeBuildingPalette = palette;
                // The analytics event is sent each time My Collection becomes the resolved
                // palette, not on every read.
                if (_activeBuildingPalette.IsMyCollectionPalette)
                {
                    _studioAnalyticsService.ReportAnalyticsEvent(new ActiveBuildingPaletteAnalyticsEvent(_activeBuildingPalette.Name));
                }
            }
            return _activeBuildingPalette;
        }
        set
        {
            _activeBuildingPalette = value;
            // Null clears the preference. The next read then finds no palette by name and falls
            // back to the main palette.
            if (value == null)
            {
                Preferences.Instance.BLStudioConfig.DefaultPalette = null;
            }
            else
            {
                Preferences.Instance.BLStudioConfig.DefaultPalette = value.Name;
            }
        }
    }

    public event VoidDelegate onPaletteDataBaseChanged;

    /// <summary>
    /// Checks registered names ignoring case, so "main" is refused while Main is loaded. "Delete"
    /// is refused only with that exact casing. Recent is not in the map, so its name is not checked
    /// here.
    /// </summary>
    public bool IsNewPaletteName(string newName)
    {
        if (loadedPaletteMap.ContainsKey(newName.ToLower()))
        {
            return false;
        }
        if (newName.Equals("Delete"))
        {
            return false;
        }
        return true;
    }

    void InitializePalettes()
    {
        // The map and list must exist before any palette is added. Main goes in first without an
        // index change.
        loadedPaletteMap = new Dictionary<string, BrickPalette>();
        m_loadedPalettes = new List<BrickPalette>();

        MasterPalette = _brickPaletteFactory.Create(_bucketFactory.Create(), new BrickPaletteInitializationData
        {
            PaletteName = k_MainPaletteName,
            IsCategory = true,
            IsMetaCategory = true,
            IsTheMainPalette = true,
            ForceToSetLoaded = true
        });
        addPalette(MasterPalette, false);

        // Recent is kept only in its property and is never registered in the map or list;
        // writeFolderToLocal saves it separately.
        Recent = _brickPaletteFactory.Create(_bucketFactory.Create(), new BrickPaletteInitializationData
        {
            PaletteName = k_RecentPaletteName,
            Capacity = 200,
            IsCategory = true,
            IsMetaCategory = true,
            ForceToIgnoreSorting = true,
            ForceToSetLoaded = true
        });

        // Loading may replace MasterPalette with the official parts palette, so the hidden set
        // below goes to whichever palette is main at that point.
        LoadPalettes();

        LoadHiddenPartsPalette();
        if (MasterPalette != null)
        {
            MasterPalette.HiddenPartFileNameSet = _hiddenPartFileNameSet;
        }
    }

    void sortLoadedPalettes()
    {
        m_loadedPalettes.Sort(delegate (BrickPalette x, BrickPalette y)
        {
            return x.Name.CompareTo(y.Name);
        });
    }

    void LoadPalettes()
    {
        // Contest palettes and My Collection are registered before the user files. A user file
        // whose name matches one of them, ignoring case, is therefore skipped by the check below.
        if (_featureFlags.GetFlag(OptionalFeature.CommunityContests))
        {
            LoadContestPalette();
        }

        LoadMyPartsPaletteIfExist();

        string paletteDirectory = _studioPathInfoManager.BucketFolderDirectory + "Folders/";
        if (!Directory.Exists(paletteDirectory))
        {
            Directory.CreateDirectory(paletteDirectory);
            // Custom Parts is loaded in both branches, before any user file is read.
            LoadCustomPartsPalette();
        }
        else
        {
            LoadCustomPartsPalette();
            foreach (string paletteFilePath in Directory.GetFiles(paletteDirectory))
            {
                // The palette name is the trimmed text after the last '/', i.e. the file name.
                // Files whose name starts with "My Favorites" are not loaded.
                string paletteName = paletteFilePath.Substring(paletteFilePath.LastIndexOf("/") + 1).Trim();
                if (paletteName.StartsWith("My Favorites"))
                {
                    continue;
                }

                Bucket bucket = _bucketFactory.Create();
                // Invalid files and names already registered are skipped without error.
                if (bucket.CheckFileIsValid(paletteFilePath) && !loadedPaletteMap.ContainsKey(paletteName.ToLower()))
                {
                    var newPalette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
                    {
                        PaletteName = paletteName,
                        PaletteFilePath = paletteFilePath,
                        EnableBrickColors = bucket.IsHavingColoredBricks,
                        EnableGrouping = bucket.IsUsingGroupedBrick,
                        EnableBrickCounting = bucket.IsUsingBrickCounting,
                        IsCustomPalette = true
                    });
                    loadedPaletteMap.Add(bucket.BucketName.ToLower(), newPalette);
                    m_loadedPalettes.Add(newPalette);
                }
            }
        }

        if (_featureFlags.GetFlag(OptionalFeature.NewPartsPalette))
        {
            LoadNewPartsPalette();
        }

        if (_featureFlags.GetFlag(OptionalFeature.RedDataParts))
        {
            LoadRedDataPartsPalette();
        }

        if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette))
        {
            LoadOfficialPartsPalette();
        }

        // Recent lives in the bucket folder itself, not in Folders/, and is loaded only if that
        // file exists.
        if (_fileSystemService.FileExists(_studioPathInfoManager.BucketFolderDirectory + k_RecentPaletteName))
        {
            Recent.RootBucket.loadFromLocal(_studioPathInfoManager.BucketFolderDirectory + k_RecentPaletteName, false);
        }
    }

    void LoadContestPalette()
    {
        var contestPalettesDirectory = _contestPalettesDirectoryPath;
        if (!Directory.Exists(contestPalettesDirectory))
        {
            return;
        }

        foreach (string paletteFilePath in Directory.GetFiles(contestPalettesDirectory))
        {
            string paletteName = paletteFilePath.Substring(paletteFilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1).Trim();
            Bucket bucket = _bucketFactory.Create();
            if (bucket.CheckFileIsValid(paletteFilePath) && !loadedPaletteMap.ContainsKey(paletteName.ToLower()))
            {
                // Contest palettes are marked as such, so writeFolderToLocal never writes them
                // back.
                var newPalette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
                {
                    PaletteName = paletteName,
                    IsAContestPalette = true,
                    PaletteFilePath = paletteFilePath,
                    EnableBrickColors = bucket.IsHavingColoredBricks,
                    EnableGrouping = bucket.IsUsingGroupedBrick,
                    EnableBrickCounting = bucket.IsUsingBrickCounting
                });
                loadedPaletteMap.Add(bucket.BucketName.ToLower(), newPalette);
                m_loadedPalettes.Add(newPalette);
            }
        }
    }

    public void RenamePalette(BrickPalette palette, string newName)
    {
        // The old key is removed first and the new one is added at the end, whether or not the
        // file move succeeded. A failed move is only logged.
        loadedPaletteMap.Remove(palette.RootBucket.BucketName.ToLower());
        try
        {
            // The file is moved from the name it was written under to the new name.
            FileSystemUtility.SanitizeFileName(palette.Name, out string oldSafePaletteName);
            FileSystemUtility.SanitizeFileName(newName, out string safePaletteName);
            palette.RootBucket.PalettePath = _studioPathInfoManager.BucketFolderDirectory + "Folders/" + safePaletteName;
            File.Move(_studioPathInfoManager.BucketFolderDirectory + "Folders/" + oldSafePaletteName, palette.RootBucket.PalettePath);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        palette.RootBucket.BucketName = newName;
        loadedPaletteMap.Add(newName.ToLower(), palette);

        NotifyPaletteDataBaseChanged();
    }

    public void writeFolderToLocal()
    {
        var paletteDirectory = _studioPathInfoManager.BucketFolderDirectory + "Folders/";
        Directory.CreateDirectory(paletteDirectory);
        foreach (var palette in Palettes)
        {
            //Write only non-original palettes
            if (!palette.RootBucket.IsChanged || palette.RootBucket.IsCategory || palette == CustomParts ||
                palette.RootBucket.IsAContestPalette || palette.IsMyCollectionPalette)
            {
                continue;
            }
            
            FileSystemUtility.SanitizeFileName(palette.Name, out string safePaletteName);
            string path = paletteDirectory + safePaletteName;
            // Each palette is written inside its own try, so one failed write is logged and the
            // rest still save.
            try
            {
                _fileSystemService.WriteAllText(path, palette.WriteToString());
            }
            catch (Exception err)
            {
                UnityEngine.Debug.LogError($"Failed to write palette: {palette.Name} at path: {path}");
                UnityEngine.Debug.LogException(err);
            }
        }

        try
        {
            // Recent and Hidden Parts are written to the bucket folder itself, and only when their
            // root buckets report loaded.
            if (Recent != null && Recent.RootBucket.IsLoaded)
            {
                FileSystemUtility.SanitizeFileName(Recent.RootBucket.BucketName, out string safePaletteName);
                _fileSystemService.WriteAllText(_studioPathInfoManager.BucketFolderDirectory + safePaletteName, Recent.WriteToString());
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        try
        {
            FileSystemUtility.SanitizeFileName(HiddenParts.RootBucket.BucketName, out string safePaletteName);
            if (HiddenParts.RootBucket.IsLoaded)
                _fileSystemService.WriteAllText(_studioPathInfoManager.BucketFolderDirectory + safePaletteName, HiddenParts.WriteToString());
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        // My Collection is saved to its own path only while it is the active building palette and
        // a session token is saved. Reading ActiveBuildingPalette here runs its getter, which can
        // resolve and initialise a palette.
        if (MyCollection != null && ActiveBuildingPalette == MyCollection && _session.IsTokenSaved)
        {
            try
            {
                _fileSystemService.WriteAllText(MyCollection.RootBucket.PalettePath, MyCollection.WriteToString());
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    public void RemoveCachedMyCollectionPaletteFile()
    {
        // File.Exists returns false for a null path, so nothing happens when there is no My
        // Collection.
        if (File.Exists(MyCollection?.RootBucket.PalettePath))
        {
            File.Delete(MyCollection.RootBucket.PalettePath);
        }
    }

    public void RemoveMyCollectionPalette()
    {
        // The palette is emptied and reloaded before it is unregistered.
        CreateOrUpdateMyPartsPalette(new List<BucketItem>());
        MyCollection.ReloadPalette();
        // Clearing the active palette also clears the preference, so the next read falls back to
        // the main palette.
        if (ActiveBuildingPalette == MyCollection)
        {
            ActiveBuildingPalette = null;
        }

        var myCollectionPalette = MyCollection;
        // MyCollection is set to null before removePalette raises the change event, so handlers
        // already see no My Collection.
        MyCollection = null;

        removePalette(myCollectionPalette);
    }

    public void CreateOrUpdateMyPartsPalette(List<BucketItem> myPartsList)
    {
        // An empty list leaves an empty palette. UpdateCache runs once, after all items are added.
        if (MyCollection == null)
        {
            CreateMyPartsPalette();
        }
        else
        {
            MyCollection.Clear(false);
        }

        foreach (var myPartItem in myPartsList)
        {
            MyCollection.AddItem(myPartItem, false, true);
        }

        MyCollection.UpdateCache();
    }

    void CreateMyPartsPalette()
    {
        // Returns without creating anything when a palette with this name is already registered;
        // passing false avoids initialising that palette.
        if (GetPalette(k_MyCollectionPaletteName, false) != null)
        {
            return;
        }

        var bucket = _bucketFactory.Create();
        MyCollection = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
        {
            PaletteName = k_MyCollectionPaletteName,
            ForceToSetLoaded = true,
            EnableGrouping = true,
            EnableBrickColors = true,
            EnableBrickCounting = true,
            IsMyCollectionPalette = true,
            PaletteFilePath = _myCollectionPalettePath
        });
        addPalette(MyCollection, false);
    }

    public BrickPalette createNewPalette(string newName)
    {
        // Returns null for a name already registered or for "Delete".
        if (!IsNewPaletteName(newName))
        {
            return null;
        }

        var bucket = _bucketFactory.Create();
        var newPalette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
        {
            PaletteName = newName,
            EnableBrickColors = true,
            ForceToSetLoaded = true,
            ForceToSetModified = true,
            IsCustomPalette = true
        });

        addPalette(newPalette);
        NotifyPaletteDataBaseChanged();

        return newPalette;
    }

    /// <summary>
    /// Add the added palette to the end of the order of  palette.
    /// </summary>
    /// <param name="newPalette">Newly added palette</param>
    /// <param name="setIndex">If false, it is a flag to not change the order of the palette.</param>
    public void addPalette(BrickPalette newPalette, bool setIndex = true)
    {
        // Adding the same instance twice is ignored. A different palette whose lower-cased name is
        // already a key makes Dictionary.Add throw; createNewPalette checks the name through
        // IsNewPaletteName before calling this.
        if (m_loadedPalettes.Contains(newPalette))
        {
            return;
        }

        m_loadedPalettes.Add(newPalette);
        loadedPaletteMap.Add(newPalette.Name.ToLower(), newPalette);
        if (setIndex)
        {
            // Index is the 1-based position after the add: with five palettes loaded, the new one
            // gets 6.
            newPalette.RootBucket.Index = m_loadedPalettes.Count;
        }
        NotifyPaletteDataBaseChanged();
    }

    /// <summary>
    /// Remove the deleted palette
    /// </summary>
    public void removePalette(BrickPalette palette)
    {
        // Both removals tolerate a palette that is not registered.
        if (m_loadedPalettes.Contains(palette))
        {
            m_loadedPalettes.Remove(palette);
        }

        if (loadedPaletteMap.ContainsKey(palette.Name.ToLower()))
        {
            loadedPaletteMap.Remove(palette.Name.ToLower());
        }

        var paletteDirectory = _studioPathInfoManager.BucketFolderDirectory + "Folders/";
        // Deletes the file under the sanitized name that saves use.
        FileSystemUtility.SanitizeFileName(palette.Name, out string safePaletteName);
        // The file is deleted only when both the folder and the file exist.
        if (Directory.Exists(paletteDirectory) && _fileSystemService.FileExists(paletteDirectory + safePaletteName))
        {
            File.Delete(paletteDirectory + safePaletteName);
        }
        NotifyPaletteDataBaseChanged();
    }

    /// <summary>
    /// Get the palette corresponding to the passed bucket name and return it.
    /// </summary>
    /// <param name="bucketName">The name of the palette to search for</param>
    /// <returns>palette</returns>
    public BrickPalette GetPalette(string bucketName, bool makeToReady = true)
    {
        UnityEngine.Debug.Log($"GetPalette: {bucketName}, {makeToReady}");
        if (string.IsNullOrEmpty(bucketName))
        {
            return null;
        }
        BrickPalette palette;
        // The lookup ignores case. With makeToReady, the palette is initialised on first access;
        // pass false to look it up without initialising it.
        if (loadedPaletteMap.TryGetValue(bucketName.ToLower(), out palette))
        {
            if (makeToReady && !palette.IsPaletteReady)
            {
                palette.InitPalette();
            }
            return palette;
        }

        return null;
    }

    public void LoadNewPartsPalette()
    {
        // Runs once: NewParts is set even when its file fails to load, so later calls do nothing
        // and an unloaded palette is never registered.
        if (NewParts == null)
        {
            var bucket = _bucketFactory.Create();
            bucket.BucketName = k_NewPartsPaletteName;
            bucket.IsCategory = true;
            bucket.IsMetaCategory = true;

            var paletteFileName = Path.Combine(_studioPathInfoManager.NewPartsPaletteDirectory, NewPartsPaletteFileName);
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // Folders are checked in reverse of their sorted order, and the first one holding
                // newparts.txt wins. A sorted [a, b, c] is checked as c, b, a. If none has the
                // file, the one in NewPartsPaletteDirectory is used.
                var newPartsSubFolders = new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());
                newPartsSubFolders.Reverse();
                foreach (var versionFolder in newPartsSubFolders)
                {
                    var filePath = Path.Combine(versionFolder, NewPartsPaletteFileName);
                    if (_fileSystemService.FileExists(filePath))
                    {
                        paletteFileName = filePath;
                        break;
                    }
                }
            }

            NewParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = k_NewPartsPaletteName,
                IsCategory = true,
                IsMetaCategory = true
            });

            bucket.loadFromLocal(paletteFileName, false);

            if (bucket.IsLoaded)
            {
                addPalette(NewParts, false);
            }
        }
    }

    public void LoadHiddenPartsPalette()
    {
        // Created once. Its items come from a file in the bucket folder named after the bucket
        // with '/' replaced by '&', and each item's file name goes into the hidden set.
        if (HiddenParts == null)
        {
            var bucket = _bucketFactory.Create();
            HiddenParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = k_HiddenPartsPaletteName,
                IsCategory = true,
                IsMetaCategory = true,
                ForceToSetLoaded = true
            });

            bucket.loadFromLocal(_studioPathInfoManager.BucketFolderDirectory + bucket.BucketName.Replace('/', '&'), true);
            foreach (BucketItem item in bucket.AllBucketItemList)
            {
                _hiddenPartFileNameSet.Add(item.ModelFileName);
            }
            addPalette(HiddenParts, false);
        }
    }

    public void LoadCustomPartsPalette()
    {
        // The palette object is created once, but every call clears it and rebuilds its items from
        // CustomPartsManager.
        if (CustomParts == null)
        {
            var bucket = _bucketFactory.Create();
            bucket.loadFromCode();
            var customPartsPalette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = k_CustomPartsPaletteName,
                IsCategory = true,
                IsMetaCategory = true,
                IsForCustomBricks = true
            });

            addPalette(customPartsPalette, false);
            CustomParts = customPartsPalette;
        }

        CustomParts.Clear(false);

        // With no custom parts, the palette is left empty and reloaded, and the change is
        // announced.
        if (CustomPartsManager.Instance.GetCustomPartsNameList().Count == 0)
        {
            CustomParts.ReloadPalette();
            NotifyPaletteDataBaseChanged();
            return;
        }

        var customRoot = CustomParts.RootBucket;
        foreach (var path in CustomPartsManager.Instance.GetCustomPartsPathList())
        {
            // Only the file's header is parsed, for the model name and description. The item keeps
            // the default colour 16, the current colour, and stores its file name without the
            // directory.
            var ldrawModel = new LDrawModel();
            ldrawModel.initHeaderWithLines(_fileSystemService.ReadAllLines(path));
            var bucketItem = new BucketItem
            {
                ModelName = ldrawModel.ModelName,
                Description = ldrawModel.Description,
                ModelFileName = Path.GetFileName(path)
            };
            customRoot.AddItem(bucketItem, false, true);
        }

        CustomParts.ReloadPalette();
        NotifyPaletteDataBaseChanged();
    }

    void LoadOfficialPartsPalette()
    {
        // Records whether the palette already held items, for the cache decision below.
        var wasPreviouslyLoaded = false;
        if (OfficialParts == null)
        {
            var bucket = _bucketFactory.Create();
            bucket.loadFromCode();
            OfficialParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = k_OfficialPartsPaletteName,
                IsCategory = true,
                IsMetaCategory = true,
                IsForCustomBricks = false
            });
            addPalette(OfficialParts, false);
        }
        else
        {
            wasPreviouslyLoaded = OfficialParts.RootBucket.AllBucketItemList.Count > 0;
        }

        if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette))
        {
            // With the official palette flag on, this palette becomes the main palette, which
            // ActiveBuildingPalette falls back to and the hide methods remove parts from.
            MasterPalette = OfficialParts;
        }

        var loadedSuccessfully = false;
        // Items are replaced only when the service lists parts; with an empty list, the existing
        // items stay.
        if (_officialPartsService.GetPartsNameList().Count != 0)
        {
            var officialRoot = OfficialParts.RootBucket;
            officialRoot.Clear(false);
            foreach (var path in _officialPartsService.GetPartsPathList())
            {
                var ldrawModel = new LDrawModel();
                ldrawModel.initHeaderWithLines(_fileSystemService.ReadAllLines(path));
                var bucketItem = new BucketItem
                {
                    ModelName = ldrawModel.ModelName,
                    Description = ldrawModel.Description,
                    ModelFileName = Path.GetFileName(path)
                };
                officialRoot.AddItem(bucketItem, false, true);
            }

            loadedSuccessfully = true;
        }

        // The cache is refreshed only when the palette moves between empty and filled. That means
        // a first fill (false, true) or an empty list after earlier items (true, false). A refill
        // of an already filled palette (true, true) skips the refresh.
        if (wasPreviouslyLoaded != loadedSuccessfully)
        {
            OfficialParts.UpdateCache();
        }

        NotifyPaletteDataBaseChanged();
    }

    public void LoadRedDataPartsPalette()
    {
        var wasPreviouslyLoaded = false;
        if (RedDataParts == null)
        {
            var bucket = _bucketFactory.Create();
            bucket.loadFromCode();
            RedDataParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = k_RedDataPartsPaletteName,
                IsCategory = true,
                IsMetaCategory = true,
                IsForCustomBricks = true
            });
            addPalette(RedDataParts, false);
        }
        else
        {
            wasPreviouslyLoaded = RedDataParts.RootBucket.AllBucketItemList.Count > 0;
        }

        var loadedSuccessfully = false;
        // A missing optional service is treated like an empty list.
        if (_redDataPartsService != null && _redDataPartsService.GetRedDataPartsNameList().Count != 0)
        {
            var redDataRoot = RedDataParts.RootBucket;
            redDataRoot.Clear(false);
            foreach (var path in _redDataPartsService.GetRedDataPartsPathList())
            {
                var ldrawModel = new LDrawModel();
                ldrawModel.initHeaderWithLines(_fileSystemService.ReadAllLines(path));
                var bucketItem = new BucketItem
                {
                    ModelName = ldrawModel.ModelName,
                    Description = ldrawModel.Description,
                    ModelFileName = Path.GetFileName(path)
                };
                redDataRoot.AddItem(bucketItem, false, true);
            }

            loadedSuccessfully = true;
        }

        // Unlike the official palette, the cache here is refreshed whenever the palette had items
        // before or received new ones.
        if (wasPreviouslyLoaded || loadedSuccessfully)
        {
            RedDataParts.UpdateCache();
        }
        
        NotifyPaletteDataBaseChanged();
    }

    void LoadMyPartsPaletteIfExist()
    {
        // At startup, My Collection is created only when its file exists on disk. The palette is
        // created empty, then the file is loaded into its root bucket.
        if (MyCollection == null && _fileSystemService.FileExists(_myCollectionPalettePath))
        {
            CreateOrUpdateMyPartsPalette(new List<BucketItem>());
            MyCollection?.RootBucket.loadFromLocal(_myCollectionPalettePath, true);
        }
    }

    public void HidePartFromMasterPalette(BucketItem item)
    {
        HiddenParts.AddItem(item, false, true);
        _hiddenPartFileNameSet.Add(item.ModelFileName);
        HiddenParts.UpdateCache();

        MasterPalette.RemoveItemFromCategories(item);
        MasterPalette.UpdateCache();
        MasterPalette.NotifyChanged();

        // The database event fires only when this item took Hidden Parts from empty to one item.
        if (HiddenParts.RootBucket.AllBucketItemList.Count == 1)
        {
            NotifyPaletteDataBaseChanged();
        }
    }

    public void NotifyPaletteDataBaseChanged()
    {
        onPaletteDataBaseChanged?.Invoke();
    }

    public void HidePartFromMasterPalette(BrickPalette palette, Bucket bucket)
    {
        // Captured before any item is added, to detect the first use of Hidden Parts.
        var selectedCateoryIsNeverUsed = HiddenParts.RootBucket.AllBucketItemList.Count == 0;
        var items = new List<BucketItem>();

        // SubIndex 0 marks a top-level category, whose items are gathered from all subcategories
        // at bucket.Index. Otherwise, only this bucket's own items are used.
        if (bucket.SubIndex == 0)
        {
            items = new List<BucketItem>();
            foreach (var subCategory in palette.GetSubCategories(bucket.Index))
            {
                items.AddRange(subCategory.AllBucketItemList);
            }
        }
        else
        {
            items.AddRange(bucket.AllBucketItemList);
        }

        foreach (var item in items)
        {
            HiddenParts.AddItem(item, false, true);
            _hiddenPartFileNameSet.Add(item.ModelFileName);
            MasterPalette.RemoveItemFromCategories(item);
        }

        HiddenParts.UpdateCache();
        MasterPalette.UpdateCache();
        bucket.NotifyOnChanged();
        HiddenParts.NotifyChanged();
        MasterPalette.NotifyChanged();

        // Category and database events fire only when Hidden Parts was empty before and now holds
        // items.
        if (HiddenParts.RootBucket.AllBucketItemList.Count > 0 & selectedCateoryIsNeverUsed)
        {
            palette.NotifyCategoryChanged();
            NotifyPaletteDataBaseChanged();
        }
    }

    public void RemovePartFromHiddenPalette(BucketItem item)
    {
        // A single restore passes true to AddItemToCategories, unlike the bulk restore below, and
        // then refreshes the main palette at once.
        HiddenParts.RemoveItem(item, true, true);
        _hiddenPartFileNameSet.Remove(item.ModelFileName);
        HiddenParts.UpdateCache();
        HiddenParts.NotifyChanged();
        MasterPalette.AddItemToCategories(item, true);
        MasterPalette?.UpdateCache();
        MasterPalette?.NotifyChanged();
        MasterPalette?.NotifyCategoryChanged();
    }

    public void RemovePartFromHiddenPalette(BrickPalette palette, Bucket bucket)
    {
        var totalBucketItemList = new List<BucketItem>();

        // Same selection rule as hiding: SubIndex 0 gathers the items of all subcategories at
        // bucket.Index.
        if (bucket.SubIndex == 0)
        {
            totalBucketItemList = new List<BucketItem>();
            foreach (var subCategory in palette.GetSubCategories(bucket.Index))
            {
                totalBucketItemList.AddRange(subCategory.AllBucketItemList);
            }
        }
        else
        {
            totalBucketItemList.AddRange(bucket.AllBucketItemList);
        }

        foreach (var item in totalBucketItemList)
        {
            HiddenParts.RemoveItem(item, false, true);
            _hiddenPartFileNameSet.Remove(item.ModelFileName);
            // Bulk restore passes false; the main palette's cache and views are refreshed once
            // after the loop.
            MasterPalette.AddItemToCategories(item, false);
        }

        HiddenParts.UpdateCache();
        HiddenParts.NotifyChanged();
        MasterPalette.UpdateCache();
        MasterPalette.NotifyChanged();
        MasterPalette.NotifyCategoryChanged();
    }

    /// <summary>
    /// Called by Zenject after construction. Instance is set before any palette is built, so it is
    /// non-null during loading.
    /// </summary>
    [Inject]
    public void Init(Bucket_Factory bucketFactory, BrickPalette_Factory brickPaletteFactory, StudioPathInfoManager studioPathInfoManager,
        IFileSystemService fileSystemService, INewPartsUpdatePathList newPartsUpdatePathList, ISession session, IStudioAnalyticsService studioAnalyticsService)
    {
        _bucketFactory = bucketFactory;
        _brickPaletteFactory = brickPaletteFactory;
        _studioPathInfoManager = studioPathInfoManager;
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _session = session;
        _studioAnalyticsService = studioAnalyticsService;
        Instance = this;
        InitializePalettes();
    }

    public void Dispose()
    {
        // Clears only the static reference; the palettes themselves are left as they are.
        Instance = null;
    }

    /// <summary>
    /// Subscribing through the interface adds to the same delegate as the public event, so both
    /// reach the same handlers.
    /// </summary>
    event VoidDelegate IPaletteDatabase.OnPaletteDataBaseChanged
    {
        add => onPaletteDataBaseChanged += value;
        remove => onPaletteDataBaseChanged -= value;
    }

    /// <summary>
    /// These interface members forward to the lower-case public methods.
    /// </summary>
    void IPaletteDatabase.WriteFolderToLocal() => writeFolderToLocal();

    BrickPalette IPaletteDatabase.CreateNewPalette(string newName) => createNewPalette(newName);

    void IPaletteDatabase.AddPalette(BrickPalette newPalette, bool setIndex) => addPalette(newPalette, setIndex);

    void IPaletteDatabase.RemovePalette(BrickPalette palette) => removePalette(palette);
}
