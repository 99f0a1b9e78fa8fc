/*
 * Keeps LDraw models in memory, keyed by lower-cased file name, in four dictionaries: submodels,
 * full-detail models, simplified (LOD1) models and custom models. isModelLoaded works as a polling
 * request. On a cache miss it resolves a file path, records the key as pending and queues a read
 * on a background loader thread, then returns false. ProcessFileCallback later parses the text on
 * that thread, stores the model and clears the pending key. One static lock guards the caches and
 * the pending set, so a key that is already being read is not queued a second time.
 * IsModelOptimized hands unoptimized models to ModelOptimizer, which processes two stacks: models
 * without an atlas on its own thread and models with an atlas on the main thread through UniTask.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Profiling;
using Script.Services;
using Script.Supports;
using Studio.DataModel.Info;
using Unity.Profiling;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// The constructor starts the loader thread and the optimizer, and becomes the instance returned by
/// Instance; terminate or Dispose stops both workers again.
/// </summary>
public class ModelLibrary : IModelLibrary, IDisposable
{
    /// <summary>
    /// Set by each constructor call, so Instance returns the most recently built library.
    /// </summary>
    private static ModelLibrary _instance;
    private readonly ILoadedFileService _loadedFileService;
    /// <summary>
    /// Makes terminate run only once, so a call through Dispose after an explicit terminate does
    /// not stop and join the loader thread a second time.
    /// </summary>
    private bool _isTerminated;

    /// <summary>
    /// Checked as the last fallback by GetModelForFileName, and treated as already loaded by
    /// isModelLoaded, which never queues a read for these keys.
    /// </summary>
    private Dictionary<string, LDrawModel> loadedCustomLDrawModelsDic;
    /// <summary>
    /// Full-detail cache, written by ProcessFileCallback and by the placeholder branch of
    /// isModelLoaded; a model with no separate LOD1 file is stored here and in the LOD1 cache as
    /// the same instance.
    /// </summary>
    private Dictionary<string, LDrawModel> loadedLDrawModelsDic;

    private Dictionary<string, LDrawModel> loadedLDrawModelsDic_LOD1;
    /// <summary>
    /// Looked up first by every query at both detail levels, so a submodel hides a library part or
    /// custom model with the same key.
    /// </summary>
    private Dictionary<string, LDrawModel> loadedSubModelsDic;

    /// <summary>
    /// Reads files on its own thread and calls ProcessFileCallback with the request data and the
    /// file text; a null text is handled as a missing file.
    /// </summary>
    StringLoader<ModelLoadRequestData> loaderThread;
    Thread modelLoaderThread;
    ModelOptimizer modelOptimizer;

    /// <summary>
    /// Keys whose read is queued but not yet processed; only the keys matter, and every value added
    /// is true.
    /// </summary>
    Dictionary<string, bool> waitToLoadedLDrawModelsDic;

    public ModelLibrary(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
        loadedLDrawModelsDic = new Dictionary<string, LDrawModel>();
        loadedSubModelsDic = new Dictionary<string, LDrawModel>();
        loadedCustomLDrawModelsDic = new Dictionary<string, LDrawModel>();
        loadedLDrawModelsDic_LOD1 = new Dictionary<string, LDrawModel>();
        waitToLoadedLDrawModelsDic = new Dictionary<string, bool>();

        loaderThread = new StringLoader<ModelLoadRequestData>(ProcessFileCallback);
        modelLoaderThread = new Thread(loaderThread.doWork);
        modelLoaderThread.Name = "Model Loader";
        modelLoaderThread.Start();

        modelOptimizer = new ModelOptimizer();
        modelOptimizer.Start();

        // Assigned after both workers are running.
        _instance = this;
    }

    public static ModelLibrary Instance
    {
        get
        {
            // Even this getter is wrapped in a profiler marker so that its call count shows up in
            // the Unity profiler.
            using (s_InstanceMarker.Auto())
            {
                return _instance;
            }
        }
    }

    /// <summary>
    /// Read-only view of the live dictionary: callers cannot add entries but do see later changes.
    /// </summary>
    public IReadOnlyDictionary<string, LDrawModel> LoadedSubModels => loadedSubModelsDic;

    public Dictionary<string, LDrawModel> LoadedCustomLDrawModels
    {
        get => loadedCustomLDrawModelsDic;
        set => loadedCustomLDrawModelsDic = value;
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, and the key is stored as given, so lookups (which
    /// lower-case their keys) only find it if it is already lower case.
    /// </summary>
    public void addModelToLOD1Library(string modelFileName, LDrawModel model)
    {
        lock (syncRoot)
        loadedLDrawModelsDic_LOD1.Add(modelFileName, model);
    }

    /// <summary>
    /// Stops the loader thread and waits for it with Join before signalling the optimizer; the
    /// optimizer only gets a flag and is not waited for.
    /// </summary>
    public void terminate()
    {
        if (_isTerminated)
        {
            return;
        }

        _isTerminated = true;

        loaderThread.terminate();
        modelLoaderThread.Join();
        modelOptimizer.Terminate();
    }

    /// <summary>
    /// Returns true only for a name that can be used for a new file: not empty or blank, with no
    /// path separator, and not already used by a submodel, a custom model or a library part.
    /// </summary>
    public bool isNewFileName(string filename)
    {
        // A single Replace does not collapse long runs: four spaces become two after one pass and
        // one after the second, so the loop repeats until no double space is left.
        while (filename != null && filename.Contains("  "))
        {
            filename = filename.Replace("  ", " ");
        }

        if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(filename.Trim()))
        {
            return false;
        }

        if (filename.Contains("/") || filename.Contains("\\"))
        {
            return false;
        }

        // The UTF-8 round trip turns unpaired surrogates into U+FFFD, so the checks below see the
        // same text that would be written as UTF-8.
        filename = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(filename));

        if (loadedSubModelsDic.ContainsKey(filename.ToLower()))
        {
            return false;
        }

        if (loadedCustomLDrawModelsDic.ContainsKey(filename.ToLower()))
        {
            return false;
        }

        // A name that resolves to a library part counts as taken even if that part was never
        // loaded.
        if (LDrawPathLibrary.Instance.getPartPath(filename.ToLower(), false) != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only reads the caches and never starts a load; returns null when nothing is cached for the
    /// name, so callers normally call isModelLoaded first.
    /// </summary>
    public LDrawModel GetModelForFileName(string modelFileName, bool useLOD1 = false)
    {
        using (s_GetModelForFileNameMarker.Auto())
        {
            if (modelFileName == null)
            {
                return null;
            }

            string key;
            using (s_GetModelToLowerMarker.Auto())
            {
                key = modelFileName.ToLower();
            }

            using (s_GetModelForFileNameDictLookupMarker.Auto())
            lock (syncRoot)
            {
                // A submodel entry wins at both detail levels; only after a miss there is the
                // level-specific cache tried, then the custom models.
                if (!loadedSubModelsDic.TryGetValue(key, out var model))
                {
                    if (useLOD1)
                    {
                        // With useLOD1 the full-detail cache is not consulted, so a model cached
                        // only at full detail gives null here.
                        if (!loadedLDrawModelsDic_LOD1.TryGetValue(key, out model) &&
                            !loadedCustomLDrawModelsDic.TryGetValue(key, out model))
                        {
                            return null;
                        }
                    }
                    else if (!loadedLDrawModelsDic.TryGetValue(key, out model) &&
                             !loadedCustomLDrawModelsDic.TryGetValue(key, out model))
                    {
                        return null;
                    }
                }

                return model;
            }
        }
    }

    /// <summary>
    /// The caller holds syncRoot; a model stored in both caches is reached once through each
    /// dictionary.
    /// </summary>
    void ClearModelDictionary(Dictionary<string, LDrawModel> dictionary)
    {
        foreach (var kvp in dictionary)
        {
            kvp.Value.Dispose();
        }

        dictionary.Clear();
    }

    /// <summary>
    /// Both level caches are emptied and their models disposed, custom models only drop cached data
    /// and stay registered, and submodels are left untouched.
    /// </summary>
    public void clearModelLibrary()
    {
        lock (syncRoot)
        {
            ClearModelDictionary(loadedLDrawModelsDic);
            ClearModelDictionary(loadedLDrawModelsDic_LOD1);
        }

        foreach (var kvp in loadedCustomLDrawModelsDic)
        {
            kvp.Value.DisposeCachedData();
        }
    }

    /// <summary>
    /// Entries are dropped without being disposed.
    /// </summary>
    public void clearSubModelLibrary()
    {
        loadedSubModelsDic.Clear();
    }

    /// <summary>
    /// Does nothing when the name is not a submodel; disposal is optional because the caller may
    /// keep using the instance.
    /// </summary>
    public void removeSubModel(string modelFileName, bool dispose = false)
    {
        var key = modelFileName.ToLower();
        if (!loadedSubModelsDic.TryGetValue(key, out var subModel))
        {
            return;
        }

        if (dispose)
        {
            subModel.Dispose();
        }

        loadedSubModelsDic.Remove(key);
    }

    /// <summary>
    /// The model is flagged as a submodel even when it is not stored; without replace an existing
    /// entry is kept and the new model ignored, with replace it is overwritten.
    /// </summary>
    public void AddSubModel(LDrawModel subModel, bool replace = false)
    {
        subModel.IsSubModel = true;

        lock (syncRoot)
        if (!replace && !loadedSubModelsDic.ContainsKey(subModel.FileName.ToLower()))
        {
            loadedSubModelsDic.Add(subModel.FileName.ToLower(), subModel);
        }
        else if (replace)
        {
            loadedSubModelsDic[subModel.FileName.ToLower()] = subModel;
        }
    }

    /// <summary>
    /// True only when the model is loaded and optimized at both levels; each check may queue a read
    /// or an optimization, so repeated polling moves the work on, and the LOD1 check only starts
    /// once the full-detail check passes.
    /// </summary>
    public bool IsModelOptimized(string modelFileName)
    {
        if (!IsModelOptimized(modelFileName, false))
        {
            return false;
        }

        if (!IsModelOptimized(modelFileName, true))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A model drawn directly is queued for optimization and reported false until the optimizer
    /// marks it done; a model rendered as a submodel is checked part by part.
    /// </summary>
    public bool IsModelOptimized(LDrawModel model, bool useLOD1 = false)
    {
        using (s_IsModelOptimizedMarker.Auto())
        {
            if (!model.IsRenderedAsSubModel)
            {
                if (model.IsOptimized)
                {
                    return true;
                }

                modelOptimizer.OptimizeModel(model);
                return false;
            }
            else
            {
                if (!model.IsFullyLoaded)
                {
                    return false;
                }

                // The loop does not stop at the first false, so one call requests loading and
                // optimization for every part at once.
                var ret = true;
                foreach (LDrawPart part in model.SubLDrawPartsList)
                {
                    // Each part is checked at the requested level; its original file, when set, is
                    // checked at both levels through the single-argument overload.
                    if (!IsModelOptimized(part.PartName, useLOD1) || (!string.IsNullOrEmpty(part.Model.OriginalFilename) && !IsModelOptimized(part.Model.OriginalFilename)))
                    {
                        ret = false;
                    }
                }

                return ret;
            }
        }
    }

    public bool IsModelOptimized(string modelFileName, bool useLOD1)
    {
        // isModelLoaded may queue a read, so GetModelForFileName is only reached once the model is
        // cached.
        if (!isModelLoaded(modelFileName, useLOD1))
        {
            return false;
        }

        LDrawModel model = GetModelForFileName(modelFileName, useLOD1);
        return IsModelOptimized(model, useLOD1);
    }

    /// <summary>
    /// Reads the file synchronously on the calling thread, bypassing the caches and the loader
    /// thread; the result is not stored. Paths are tried in the library, then in the current
    /// directory, then in the submodel palette data directory, and the LOD1 path replaces the full
    /// one when requested and available.
    /// </summary>
    public LDrawModel getModelForFileNameReload(string modelFileName, bool useLOD1)
    {
        var fullPath = LDrawPathLibrary.Instance.getPartPath(modelFileName, false);
        var lod1Path = LDrawPathLibrary.Instance.getPartPath(modelFileName, true);

        var isSubModelPath = false;

        if (string.IsNullOrEmpty(fullPath))
        {
            fullPath = LDrawPathLibrary.Instance.getPartPathInCurrentDirectory(modelFileName);
        }

        if (string.IsNullOrEmpty(fullPath))
        {
            fullPath = LDrawPathLibrary.Instance.getPartPathInSubmodelPaletteDataDirectory(modelFileName);
            // The flag is set even when this last lookup also fails; fullPath is then null and the
            // flag is never read.
            isSubModelPath = true;
        }

        if (useLOD1 && lod1Path != null)
        {
            fullPath = lod1Path;
        }

        LDrawModel model = new LDrawModel();
        model.useLOD1 = useLOD1;
        if (fullPath != null)
        {
            // File.ReadAllLines throws on read errors, and the exception reaches the caller.
            var lines = File.ReadAllLines(fullPath);

            if (lines != null && model.initWithLines(lines))
            {
                model.FileName = modelFileName;
                model.ModelType = LDrawPathLibrary.Instance.getPathType(modelFileName);
                if (isSubModelPath)
                {
                    model.IsSubModel = true;
                    model.ModelType = LDrawPathLibrary.PathType.Parts;
                }

                return model;
            }
        }

        // Placeholder for a missing or unparsable file: already parsed, one empty step, and every
        // name set to the requested file name, so callers get an empty model instead of null.
        model.isNullModel = true;
        model.IsParsed = true;
        model.IsSubModel = false;
        // A chained assignment gives all three fields the same name; the next line copies it into
        // FileName.
        model.ldrawModelName = model.Description = model.ModelName = modelFileName;
        model.FileName = model.Description = model.ModelName;
        model.ModelNameWOExt = ExcludeExtension(modelFileName);
        model.addStep(new LDrawStep());

        return model;
    }

    public bool IsModelLoaded(string modelFileName, bool useLOD1 = false)
    {
        return isModelLoaded(modelFileName, useLOD1);
    }

    /// <summary>
    /// Returns true only when the model is cached and fully loaded, including its original file
    /// when it has one. On a miss it resolves a path, queues a read and returns false, so callers
    /// poll until the callback has stored the model.
    /// </summary>
    public bool isModelLoaded(string modelFileName, bool useLOD1 = false)
    {
        using (s_IsModelLoadedMarker.Auto())
        {
            if (modelFileName == null)
            {
                return false;
            }

            string key;
            using (s_IsModelLoadedToLowerMarker.Auto())
            {
                key = modelFileName.ToLower();
            }
            var ret = false;
            using (s_IsModelLoadedDictLookupMarker.Auto())
            lock (syncRoot)
            {
                // Any submodel counts as loaded; otherwise only the cache for the requested level
                // is checked.
                if (loadedSubModelsDic.ContainsKey(key))
                {
                    ret = true;
                }
                else if (useLOD1 && loadedLDrawModelsDic_LOD1.ContainsKey(key))
                {
                    ret = true;
                }
                else if (!useLOD1 && loadedLDrawModelsDic.ContainsKey(key))
                {
                    ret = true;
                }
            }

            if (!ret)
            {
                using (s_DeterminePathMarker.Auto())
                {
                    lock (syncRoot)
                    {
                        using (s_IsModelLoadedDictLookupMarker.Auto())
                        {
                            // A read for this key is already in flight, so the path is not
                            // resolved again.
                            if (waitToLoadedLDrawModelsDic.ContainsKey(key))
                            {
                                return false;
                            }
                        }
                    }

                    string path = LDrawPathLibrary.Instance.getPartPath(key, false);
                    string lod1Path = LDrawPathLibrary.Instance.getPartPath(key, true);

                    bool isDatNull = false;
                    var isModelInCurrentFolderPath = false;
                    // Fallback order: library, then the current directory, then the submodel
                    // palette data directory.
                    if (string.IsNullOrEmpty(path))
                    {
                        isModelInCurrentFolderPath = true;
                        path = LDrawPathLibrary.Instance.getPartPathInCurrentDirectory(key);
                        // Files outside the library have no LOD1 variant; with pathLOD1 null, the
                        // callback stores one instance in both caches.
                        lod1Path = null;
                    }

                    var isModelInSubmodelPaletteDataPath = false;
                    if (string.IsNullOrEmpty(path))
                    {
                        isModelInCurrentFolderPath = false;
                        isModelInSubmodelPaletteDataPath = true;
                        path = LDrawPathLibrary.Instance.getPartPathInSubmodelPaletteDataDirectory(key);
                        lod1Path = null;
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        isModelInSubmodelPaletteDataPath = false;
                        bool isCustomModel;
                        using (s_IsModelLoadedDictLookupMarker.Auto())
                        {
                            isCustomModel = LoadedCustomLDrawModels.ContainsKey(key);
                        }

                        // Custom models need no read; ret stays true and the final block finds the
                        // model in the custom cache.
                        if (isCustomModel)
                        {
                            ret = true;
                            path = null; lod1Path = null;
                        }
                        else
                        {
                            // file not found in library
                            isModelInCurrentFolderPath = false;
                            // For an unknown name the library's null.dat is read instead, but
                            // under the requested key, so the name maps to that model; isDatNull
                            // marks it as a null model and skips the part-info lookup.
                            isDatNull = true;
                            path = LDrawPathLibrary.Instance.getPartPath("null.dat", false);
                            lod1Path = LDrawPathLibrary.Instance.getPartPath("null.dat", true);

                            using (SharedProfilerMarkers.DebugLogMarker.Auto())
                            {
                                Debug.Log(key + "=>" + path);
                            }
                        }
                    }
                    if (useLOD1 && lod1Path != null)
                    {
                        path = lod1Path;
                    }

                    // path is null here only for custom models, or when null.dat itself cannot be
                    // resolved; the latter reaches the placeholder block below.
                    if (path != null)
                    {
                        lock (syncRoot)
                        {
                            using (s_IsModelLoadedDictLookupMarker.Auto())
                            {
                                // Checked again under the lock because the lock was released while
                                // paths were resolved, and another caller may have queued the same
                                // key in the meantime.
                                if (waitToLoadedLDrawModelsDic.ContainsKey(key))
                                {
                                    return false;
                                }

                                // Marked pending before the read is queued, so the callback's
                                // Remove always finds the key.
                                waitToLoadedLDrawModelsDic.Add(key, true);
                            }
                        }

                        // Only queues the read; ProcessFileCallback runs later on the loader
                        // thread, so this call reports not loaded.
                        loaderThread.readAllLines(path, new ModelLoadRequestData()
                        {
                            Key = key,
                            Path = path,
                            PathLOD1 = lod1Path,
                            ModelFileName = modelFileName,
                            IsModelInCurrentFolderPath = isModelInCurrentFolderPath,
                            UseLOD1 = useLOD1,
                            IsNullModel = isDatNull,
                            IsModelInSubmodelPaletteDataPath = isModelInSubmodelPaletteDataPath
                        });
                        return false;
                    }
                }
            }

            // Reached when neither a path nor a custom model exists. A placeholder already marked
            // optimized is stored at both levels, so later calls hit the cache and no read is
            // tried again.
            if (!ret)
            {
                using (s_CreateEmptyModelMarker.Auto())
                {
                    var emptyModel = new LDrawModel();
                    emptyModel.isNullModel = true;
                    emptyModel.useLOD1 = useLOD1;
                    emptyModel.IsParsed = true;
                    emptyModel.IsSubModel = false;
                    emptyModel.ldrawModelName = emptyModel.Description = emptyModel.ModelName = key;
                    emptyModel.FileName = emptyModel.Description = emptyModel.ModelName;
                    emptyModel.ModelNameWOExt = ExcludeExtension(key);
                    emptyModel.isOptimized = true;
                    emptyModel.addStep(new LDrawStep());

                    using (s_IsModelLoadedDictLookupMarker.Auto())
                    lock (syncRoot)
                    {
                        if (!loadedLDrawModelsDic.ContainsKey(key))
                        {
                            loadedLDrawModelsDic.Add(key, emptyModel);
                        }

                        if (!loadedLDrawModelsDic_LOD1.ContainsKey(key))
                        {
                            loadedLDrawModelsDic_LOD1.Add(key, emptyModel);
                        }
                    }

                    return true;
                }
            }

            using (s_LoadLOD1Marker.Auto())
            {
                // Reached only for a cache hit or a custom model.
                LDrawModel model = GetModelForFileName(modelFileName, useLOD1);
                if (model == null)
                {
                    return false;
                }

                // lod1の場合は、パーツ画像を動的読み込みしないのでこの読み込み判定は必要ないが、念のため読み込み
                if (!string.IsNullOrEmpty(model.OriginalFilename))
                {
                    // The recursive call checks the original file at full detail and may itself
                    // queue a read for it.
                    return isModelLoaded(model.OriginalFilename) && model.IsFullyLoaded;
                }

                return model.IsFullyLoaded;
            }
        }
    }

    /// <summary>
    /// Runs on the loader thread for each queued read. It builds the model from the text, sets its
    /// flags, stores it by the rules below and removes the key from the pending set in every
    /// branch, so a later isModelLoaded either finds the model or can try again.
    /// </summary>
    void ProcessFileCallback(in ModelLoadRequestData request, string data)
    {
        var key = request.Key;
        var path = request.Path;
        var pathLOD1 = request.PathLOD1;
        var modelFileName = request.ModelFileName;
        var useLOD1 = request.UseLOD1;
        var isModelInCurrentFolderPath = request.IsModelInCurrentFolderPath;
        var isDatNull = request.IsNullModel;
        var isModelInSubmodelPaletteDataPath = request.IsModelInSubmodelPaletteDataPath;

        var model = new LDrawModel();
        model.useLOD1 = useLOD1;
        // A null text is treated as a missing file; TryAdd keeps any entry already present for the
        // key.
        if (data == null)
        {
            model.isNullModel = true;
            model.IsParsed = true;
            model.IsSubModel = false;
            model.ldrawModelName = model.Description = model.ModelName = key;
            model.FileName = model.Description = model.ModelName;
            model.ModelNameWOExt = ExcludeExtension(key);
            model.addStep(new LDrawStep());

            using (s_LoadModelCallbackDictLookupMarker.Auto())
            {
                lock (syncRoot)
                {
                    loadedLDrawModelsDic.TryAdd(key, model);
                    loadedLDrawModelsDic_LOD1.TryAdd(key, model);
                    waitToLoadedLDrawModelsDic.Remove(key);
                }
            }

            return;
        }

        string[] lines;
        using (s_SplitIntoLinesMarker.Auto())
        {
            // The text is split on '\n' only, so lines from CRLF files keep their '\r' for
            // initWithLines to handle.
            lines = data.Split('\n');
        }

        if (model.initWithLines(lines, new Range(0, lines.Length)))
        {
            // .ldr files from the current directory are registered as submodels of the loaded
            // file, replacing any with the same name, and are left out of the level caches below.
            if (isModelInCurrentFolderPath && path.EndsWith(".ldr"))
            {
                model.IsSubModel = true;
                _loadedFileService.LoadedFile.AddSubModel(model, true);
            }

            model.FileName = modelFileName;
            model.ModelType = LDrawPathLibrary.Instance.getPathType(modelFileName);
            model.isNullModel = isDatNull;
            // A file whose full path lies under the custom parts directory is flagged as custom.
            if (Path.GetFullPath(path)
                .StartsWith(StudioPathInfoManager.Instance.CustomPartsDir))
            {
                model.IsCustomModel = true;
            }

            // Files from the submodel palette data directory are used as submodels of parts type.
            if (isModelInSubmodelPaletteDataPath)
            {
                model.IsSubModel = true;
                model.ModelType = LDrawPathLibrary.PathType.Parts;
            }

            // Part info comes from the original file name when set, else from the file name;
            // null.dat substitutes get none.
            if (!isDatNull)
            {
                if (!string.IsNullOrEmpty(model.OriginalFilename))
                {
                    var firstMapping = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(model.OriginalFilename);
                    model.PartInfo = firstMapping;
                }
                else
                {
                    var firstMapping = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(model.FileName);
                    model.PartInfo = firstMapping;
                }
            }

            // With no simplified file, the same instance serves both levels and is stored in both
            // caches; otherwise only the requested level is stored, so the other level still
            // triggers its own read. Files from the current directory are cached here only when
            // they are not .ldr files; .ldr files were added as submodels above.
            lock (syncRoot)
            if (pathLOD1 == null)
            {
                if (!isModelInCurrentFolderPath || !path.EndsWith(".ldr"))
                {
                    if (useLOD1)
                    {
                        loadedLDrawModelsDic_LOD1.TryAdd(key, model);
                        loadedLDrawModelsDic.TryAdd(key, model);
                    }
                    else
                    {
                        loadedLDrawModelsDic_LOD1.TryAdd(key, model);
                        loadedLDrawModelsDic.TryAdd(key, model);
                    }
                }
            }
            else
            {
                if (!isModelInCurrentFolderPath)
                {
                    if (!useLOD1)
                    {
                        loadedLDrawModelsDic.TryAdd(key, model);
                    }
                    else
                    {
                        loadedLDrawModelsDic_LOD1.TryAdd(key, model);
                    }
                }
            }

            // Cleared only after the model is stored, so for stored keys there is no moment when
            // the key is neither pending nor cached and a second read could be queued.
            lock (syncRoot)
            {
                waitToLoadedLDrawModelsDic.Remove(key);
            }
        }
        else
        {
            // Parsing failed: the same placeholder as for a null text, added at both levels only
            // when the key is free.
            model.isNullModel = true;
            model.IsParsed = true;
            model.IsSubModel = false;
            model.ldrawModelName = model.Description = model.ModelName = key;
            model.FileName = model.Description = model.ModelName;
            model.ModelNameWOExt = ExcludeExtension(key);
            model.addStep(new LDrawStep());

            lock (syncRoot)
            if (!loadedLDrawModelsDic.ContainsKey(key))
            {
                loadedLDrawModelsDic.Add(key, model);
            }

            lock (syncRoot)
            if (!loadedLDrawModelsDic_LOD1.ContainsKey(key))
            {
                loadedLDrawModelsDic_LOD1.Add(key, model);
            }

            lock (syncRoot)
            {
                waitToLoadedLDrawModelsDic.Remove(key);
            }
        }
    }

    /// <summary>
    /// Cuts at the last dot: "3001.dat" gives "3001", "a.b.ldr" gives "a.b", and a name without a
    /// dot is returned unchanged.
    /// </summary>
    private static string ExcludeExtension(string fileName)
    {
        using (s_ExcludeExtensionMarker.Auto())
        {
            return fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName;
        }
    }

    /// <summary>
    /// Disposal only stops the workers; cached models are not disposed here.
    /// </summary>
    public void Dispose()
    {
        terminate();
    }

    /// <summary>
    /// Shared by all instances because it is static; it guards waitToLoadedLDrawModelsDic and the
    /// model caches written by the loader thread.
    /// </summary>
    static object syncRoot = new object();
    static readonly ProfilerMarker s_IsModelOptimizedMarker = new ProfilerMarker("ModelLibrary.IsModelOptimized");
    static readonly ProfilerMarker s_IsModelLoadedMarker = new ProfilerMarker("ModelLibrary.IsModelLoaded");
    static readonly ProfilerMarker s_GetModelForFileNameMarker = new ProfilerMarker("ModelLibrary.GetModelForFileName");
    static readonly ProfilerMarker s_DeterminePathMarker = new ProfilerMarker("Determine Path");
    static readonly ProfilerMarker s_CreateEmptyModelMarker = new ProfilerMarker("Create Empty Model");
    static readonly ProfilerMarker s_LoadLOD1Marker = new ProfilerMarker("Load LOD1");
    static readonly ProfilerMarker s_ExcludeExtensionMarker = new ProfilerMarker("ModelLibrary.ExcludeExtension");
    static readonly ProfilerMarker s_SplitIntoLinesMarker = new ProfilerMarker("Split To Lines");
    static readonly ProfilerMarker s_GetModelToLowerMarker = new ProfilerMarker("GetModel ToLower");
    static readonly ProfilerMarker s_IsModelLoadedToLowerMarker = new ProfilerMarker("IsModelLoaded ToLower");
    static readonly ProfilerMarker s_GetModelForFileNameDictLookupMarker = new ProfilerMarker("GetModelForFileName Dict Lookup");
    static readonly ProfilerMarker s_IsModelLoadedDictLookupMarker = new ProfilerMarker("IsModelLoaded Dict Lookup");
    static readonly ProfilerMarker s_LoadModelCallbackDictLookupMarker = new ProfilerMarker("Load Model Callback Dict Lookup");
    static readonly ProfilerMarker s_InstanceMarker = new ProfilerMarker("ModelLibrary.Instance");

    /// <summary>
    /// Carries each request's context through the loader thread, since the callback receives only
    /// this value and the file text.
    /// </summary>
    struct ModelLoadRequestData
    {
        public string Key;
        public string Path;
        public string PathLOD1;
        public string ModelFileName;
        public bool IsModelInCurrentFolderPath;
        public bool UseLOD1;
        public bool IsNullModel;
        public bool IsModelInSubmodelPaletteDataPath;
    }
}

/// <summary>
/// Optimizes queued models in LIFO order, so the newest request is handled first. Models with an
/// atlas are handled on the main thread in a UniTask loop and all others on a dedicated thread,
/// each in batches of up to 100.
/// </summary>
public class ModelOptimizer
{
    /// <summary>
    /// Model being optimized on the worker thread; OptimizeModel compares against it so a model in
    /// progress is not pushed again.
    /// </summary>
    LDrawModel _currentModel;
    LDrawModel _currentModelWithAtlas;

    bool _isTerminate;
    readonly Stack<LDrawModel> _modelStack = new Stack<LDrawModel>();

    readonly Stack<LDrawModel> _modelWithAtlasStack = new Stack<LDrawModel>();

    readonly object _syncRootForModelStack = new object();
    readonly object _syncRootForModelWithAtlasStack = new object();
    private Thread _thread;

    /// <summary>
    /// The thread is only created here; Start runs it.
    /// </summary>
    public ModelOptimizer()
    {
        _thread = new Thread(DoWorkInThread);
        _thread.Name = "ModelOptimizer";
    }

    /// <summary>
    /// Only sets the flag: the loops stop at their next check, a running optimize call finishes
    /// first, and the thread is not joined.
    /// </summary>
    public void Terminate()
    {
        _isTerminate = true;
    }

    /// <summary>
    /// Only the models currently in progress are compared, so a model already waiting on a stack
    /// can be pushed again; the IsOptimized check at pop time skips such repeats.
    /// </summary>
    public void OptimizeModel(LDrawModel model)
    {
        lock (_syncRootForModelStack)
        {
            if (ReferenceEquals(_currentModel, model))
            {
                return;
            }
        }

        lock (_syncRootForModelWithAtlasStack)
        {
            if (ReferenceEquals(_currentModelWithAtlas, model))
            {
                return;
            }
        }

        if (model.IsOptimized)
        {
            return;
        }

        // Models with an atlas are routed to the main-thread stack, all others to the
        // worker-thread stack.
        if (model.Atlas != null)
        {
            lock (_syncRootForModelWithAtlasStack)
            {
                _modelWithAtlasStack.Push(model);
            }
        }
        else
        {
            lock (_syncRootForModelStack)
            {
                _modelStack.Push(model);
            }
        }
    }

    public void Start()
    {
        _thread.Start();
        // Forget runs the main-thread loop without awaiting it, so Start returns at once.
        DoWorkInMainThread().Forget();
    }

    async UniTaskVoid DoWorkInMainThread()
    {
        // The first batch waits for the next player-loop step.
        await UniTask.Yield();
        while (!_isTerminate)
        {
            DoWorkSynchronousForModelWithAtlas();

            // The loop yields only when the stack is empty, so while models keep arriving batches
            // run one after another within the same frame.
            if (_modelWithAtlasStack.Count == 0)
            {
                await UniTask.Yield();
            }
        }
    }

    void DoWorkInThread()
    {
        while (!_isTerminate)
        {
            DoWorkSynchronous();

            // Sleeps 10 ms when idle so the thread does not spin on an empty stack.
            if (_modelStack.Count == 0)
            {
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// Pops and optimizes up to 100 models, stopping early when the stack is empty or termination
    /// was requested.
    /// </summary>
    void DoWorkSynchronous()
    {
        using (s_ProfilerMarkerDoWorkSynchronous.Auto())
        {
            for (var i = 0; i < 100; i++)
            {
                if (_isTerminate)
                {
                    return;
                }

                lock (_syncRootForModelStack)
                {
                    if (_modelStack.Count == 0)
                    {
                        return;
                    }

                    _currentModel = _modelStack.Pop();
                }

                // Skips models pushed more than once or optimized elsewhere after being queued.
                if (!_currentModel.IsOptimized)
                {
                    try
                    {
                        // After optimize(true) the model is passed to MeshGenerator.Current when
                        // one exists; an exception is logged and the batch goes on with the next
                        // model, so one bad model does not stop the worker.
                        _currentModel.optimize(true);
                        if (MeshGenerator.Current != null)
                        {
                            MeshGenerator.Current.Add(_currentModel);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                lock (_syncRootForModelStack)
                {
                    // Cleared under the same lock OptimizeModel uses, so after this the model can
                    // be queued again.
                    _currentModel = null;
                }
            }
        }
    }

    /// <summary>
    /// Same batch loop as DoWorkSynchronous, run on the main thread for models that have an atlas.
    /// </summary>
    void DoWorkSynchronousForModelWithAtlas()
    {
        using (s_ProfilerMarkerDoWorkSynchronousForModelWithAtlas.Auto())
        {
            for (var i = 0; i < 100; i++)
            {
                if (_isTerminate)
                {
                    return;
                }

                lock (_syncRootForModelWithAtlasStack)
                {
                    if (_modelWithAtlasStack.Count == 0)
                    {
                        return;
                    }

                    _currentModelWithAtlas = _modelWithAtlasStack.Pop();
                }

                // As in the worker batch, models that are already optimized are skipped.
                if (!_currentModelWithAtlas.IsOptimized)
                {
                    try
                    {
                        _currentModelWithAtlas.optimize(true);
                        if (MeshGenerator.Current != null)
                        {
                            MeshGenerator.Current.Add(_currentModelWithAtlas);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                lock (_syncRootForModelWithAtlasStack)
                {
                    // Cleared under the atlas lock so OptimizeModel can queue this model again.
                    _currentModelWithAtlas = null;
                }
            }
        }
    }

    static ProfilerMarker s_ProfilerMarkerDoWorkSynchronous =
        new ProfilerMarker("ModelOptimizer.DoWorkSynchronous");

    static ProfilerMarker s_ProfilerMarkerDoWorkSynchronousForModelWithAtlas =
        new ProfilerMarker("ModelOptimizer.DoWorkSynchronousForModelWithAtlas");
}
