using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

/// <summary>
/// The editor's model operations: opening, creating and closing files and adding and removing
/// parts. Some files call it BelleMex. Parts reach the scene through the signals it fires, which
/// GameWorld handles.
/// </summary>
public class BLStudio : IModelLoaderService
{
    public delegate void VoidDelegate();

    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);

    public delegate void LDrawPartCollectionDelegate(ICollection<LDrawPart> parts);

    public enum AlignDirectionT
    {
        Top,
        Bottom,
        Left,
        Right,
        Near,
        Far
    }

    public static BLStudio Instance { get; private set; }

    // The editor outlives a reload of the build-mode scene, and so do the singletons that listen to
    // it: its events are kept across the instances the scenes make.
    private static VoidDelegate s_onCompleteOpenModel;
    private static VoidDelegate s_onOpenLDrawFile;
    private static VoidDelegate s_onActiveModelChanged;
    private static VoidDelegate s_onPostChangeHide;
    private static LDrawPrimitiveDelegate s_onChangeHidePrimitive;
    private static LDrawPrimitiveDelegate s_onTransformPrimitive;
    private static LDrawPartCollectionDelegate s_onChangeHidePrimitives;

    public VoidDelegate onCompleteOpenModel { get => s_onCompleteOpenModel; set => s_onCompleteOpenModel = value; }
    public VoidDelegate onOpenLDrawFile { get => s_onOpenLDrawFile; set => s_onOpenLDrawFile = value; }
    public VoidDelegate onActiveModelChanged { get => s_onActiveModelChanged; set => s_onActiveModelChanged = value; }
    public VoidDelegate onPostChangeHide { get => s_onPostChangeHide; set => s_onPostChangeHide = value; }
    public LDrawPrimitiveDelegate onChangeHidePrimitive { get => s_onChangeHidePrimitive; set => s_onChangeHidePrimitive = value; }
    public LDrawPrimitiveDelegate onTransformPrimitive { get => s_onTransformPrimitive; set => s_onTransformPrimitive = value; }
    public LDrawPartCollectionDelegate onChangeHidePrimitives { get => s_onChangeHidePrimitives; set => s_onChangeHidePrimitives = value; }

    private readonly ILoadedFileService _loadedFileService;
    private readonly ILoadedFileServiceSetter _loadedFileServiceSetter;
    private readonly TabbarManager _tabbarManager;
    private readonly SignalBus _signalBus;
    private readonly Script.Supports.ILDrawFileLoader.Factory _lDrawFileLoaderFactory;
    private readonly Ins_InsData.Factory _insDataFactory;

    // The file being opened, until it is fully loaded; an abort closes it again.
    private LDrawFile _openingFile;

    public BLStudio(ILoadedFileService loadedFileService, ILoadedFileServiceSetter loadedFileServiceSetter,
        TabbarManager tabbarManager, SignalBus signalBus, Script.Supports.ILDrawFileLoader.Factory lDrawFileLoaderFactory,
        Ins_InsData.Factory insDataFactory)
    {
        _insDataFactory = insDataFactory;
        Instance = this;
        _loadedFileService = loadedFileService;
        _loadedFileServiceSetter = loadedFileServiceSetter;
        _tabbarManager = tabbarManager;
        _signalBus = signalBus;
        _lDrawFileLoaderFactory = lDrawFileLoaderFactory;

        _loadedFileService.ActiveModelChanged += () => onActiveModelChanged?.Invoke();
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
    }

    public LDrawFile LoadedFile => _loadedFileService.LoadedFile;

    /// <summary>
    /// The colour the building palette gives its colour-16 parts: the palette colour preference.
    /// </summary>
    public ColorTile? BuildingPaletteColor
    {
        get => new ColorTile(Preferences.Instance.BLStudioConfig.PaletteColorCode);
        set => Preferences.Instance.BLStudioConfig.PaletteColorCode = value?.LDrawColorCode ?? 16;
    }

    private void HandleFileFullyLoaded()
    {
        _openingFile = null;
        // Once its parts are in place, a file that brought no instruction (.io files keep theirs)
        // gets one page a step of its main model; the step table is rebuilt from it on this signal.
        LDrawFile file = _loadedFileService.LoadedFile;
        if (file != null && file.InsData == null)
        {
            file.InsData = _insDataFactory.Create();
            file.InsData.InitWithLDrawFile(file);
        }
        onCompleteOpenModel?.Invoke();
    }

    /// <summary>
    /// Reads an .ldr, .mpd, .io or .lxf/.lxfml file and makes it the loaded file; GameWorld then adds its parts over
    /// the next frames. A file that cannot be read is logged and nothing changes.
    /// </summary>
    public void openModelByPath(string path, bool setToModified = false, string defaultFilePath = null,
        bool addToRecentlyOpenedModels = true, bool async = false)
    {
        LDrawFile file = null;
        try
        {
            _lDrawFileLoaderFactory.Create(new Script.Supports.ILDrawFileLoader.InitializationData { Path = path, Callback = f => file = f }).DoWork();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return;
        }

        if (file?.ActiveModel == null)
        {
            Debug.LogError("No model in " + path);
            return;
        }

        if (defaultFilePath != null)
        {
            file.FilePath = defaultFilePath;
        }

        file.IsModified = setToModified;
        _signalBus.TryFire(new FileLoadingSignal());
        openModelByLDrawFile(file);
    }

    public void openModelByLDrawFile(LDrawFile ldrawFile)
    {
        _openingFile = ldrawFile;
        _tabbarManager.AddLDrawFile(ldrawFile);
        _loadedFileServiceSetter.SetLoadedFile(ldrawFile);
        onOpenLDrawFile?.Invoke();
    }

    /// <summary>
    /// Opens a new file holding one empty model; done once the scene has loaded it (its progress box closed).
    /// </summary>
    public async UniTask newEmptyModel()
    {
        var file = new LDrawFile();
        file.initWithLines(new[] { "0 Untitled Model", "0 Name: " + _tabbarManager.NewUntitledFileName() });
        var loaded = new UniTaskCompletionSource();
        void HandleLoaded() => loaded.TrySetResult();
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleLoaded);
        try
        {
            openModelByLDrawFile(file);
            await loaded.Task;
        }
        finally
        {
            _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleLoaded);
        }
    }

    /// <summary>
    /// Rolls back a file whose opening was aborted: it leaves the list of open files.
    /// </summary>
    public void CancelFileOpen()
    {
        if (_openingFile == null)
            return;

        _tabbarManager.RemoveLDrawFile(_openingFile);
        _openingFile = null;
    }

    public void ClearLoadedFile()
    {
        _loadedFileServiceSetter.ClearLoadedFile();
    }

    public void addBrick(LDrawPart part)
    {
        var step = LoadedFile.ActiveModel.Steps[LoadedFile.ActiveModel.Steps.Count - 1];
        BLStudioWrapper.Instance.insertBrick(step, part, step.SubPrimitives.Count, true, true);
    }

    /// <summary>
    /// The file's LDraw text as a stream, as it is uploaded.
    /// </summary>
    public System.IO.Stream GetStreamForLDrawFile(LDrawFile ldrawFile)
    {
        return new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(ldrawFile.Write()));
    }

    public List<LDrawPart> getAllBricks()
    {
        return new List<LDrawPart>(LoadedFile.ActiveModel.SubLDrawPartsList);
    }
}
