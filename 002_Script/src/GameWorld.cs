/*
 * Turns the parts of the loaded model into scene objects and runs the app's startup, file-opening
 * and exit flow. Added parts arrive through signals or a reload and wait in waitingPartToAddList.
 * Update drains that queue, up to 200 parts per frame, through addPart, which requeues parts whose
 * models are not ready; otherwise it instantiates a DrawableElement, maps the part to it and grows
 * the model bounds, while a progress box shows loading and rendering counts. When the queue is
 * empty and no file is being parsed, the load is marked complete, brick counts are checked,
 * submodel enable state is reapplied, and FileFullyLoadedSignal lets openFileCoroutine open the
 * next queued file. The part-to-element map shared by these methods is either the file-wide map or
 * a nested map that _OnEditingSubModelChanged selects during submodel or assembly editing. On
 * macOS a loopback listener feeds file names into the open queue, and quitting waits until
 * ExitStudio has dealt with open tabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Script.PriviNex.Analytics;
using Script.Bucket;
using Script.Physics;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.StudioZenject.Signals.Model;
using Script.Supports.StudioPath;
using Studio.Application.Services;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Viewport;
using Script.Preference;
using Studio.Application.Signals.FileState;
using Studio.Application.Signals;
using Studio.DataModel.Info;
using Studio.PreferencesFramework;
using Studio.Supports.Utils;
using UnityEngine;
using Zenject;
using Unity.Profiling;
using Debug = UnityEngine.Debug;
using Ins_StepItemDataManager = InstructionMaker.IStepItemDataService;
using AppPath = Script.Supports.StudioPath.AppDirectory;
using AppDataPath = Script.Supports.StudioPath.CachedApplicationDataDirectory;

/// <summary>
/// Scene singleton, exposed as Current; every part object created by addPart is parented to this
/// object's transform.
/// </summary>
public class GameWorld : MonoBehaviour
{
    public delegate void LDrawPartDelegate(LDrawPart part);

    public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

    public delegate void VoidDelegate();

    /// <summary>
    /// Per-connection state for the file-open listener: the accepted socket and the buffer its
    /// single receive writes into. A new instance, with a fresh zero-filled buffer, is made for
    /// each accepted connection.
    /// </summary>
    public class AsyncObject
    {
        public byte[] Buffer;
        public Socket WorkingSocket;

        public AsyncObject(int bufferSize)
        {
            Buffer = new byte[bufferSize];
        }
    }

    /// <summary>
    /// Assigned in Awake and in Init. TimeFromStart reads through it and returns 0 while it is
    /// null; ClearAllObjects and Update clear the active map through it.
    /// </summary>
    public static GameWorld Current;

    /// <summary>
    /// When a load is aborted from the progress box, Update destroys these objects and empties the
    /// list before closing the loading tab.
    /// </summary>
    public List<GameObject> abortGameObjectList = new List<GameObject>();

    //파일 오픈 message를 처리하기 위한 것.
    private List<string> filesFromMessage = new List<string>();
    /// <summary>
    /// Files from the command line, plus names moved in from filesFromMessage. openFileCoroutine
    /// opens them from the front, one per completed load, and removes each entry after handing it
    /// to the wrapper.
    /// </summary>
    private List<string> filesToOpen = new List<string>();
    /// <summary>
    /// Auto-save files the user agreed to recover. openFileCoroutine opens all of them before any
    /// file in filesToOpen, passing true as the second argument of openModelByPath.
    /// </summary>
    private List<string> filesToRecovery = new List<string>();
    /// <summary>
    /// Restriction handed to UpdateEnableState. _OnEditingSubModelChanged treats an empty set the
    /// same as null, meaning no restriction.
    /// </summary>
    private HashSet<LDrawPart> _enabledPartsSet;
    /// <summary>
    /// Handshake between coRoutineForFileOpen and the socket callbacks. The coroutine sets it false
    /// before each BeginAccept and waits until the receive callback sets it true, so one connection
    /// is served at a time.
    /// </summary>
    private bool isFileOpenMessageDone = true;
    /// <summary>
    /// Lets Update start openFileCoroutine on the first frame only.
    /// </summary>
    private bool m_isFirstUpdate = true;
    /// <summary>
    /// Brick count captured when the waiting queue drains. The completion step compares it with
    /// GetTotalBricksIncludingAssemblies for the active model.
    /// </summary>
    private int _lastCompletedModelLoadedPartsCount;
    /// <summary>
    /// Reference images are cleared with the part objects on close, abort and reload, and are
    /// reloaded from the open file when a reload starts.
    /// </summary>
    [SerializeField]
    private ReferenceImageRoot _referenceImageRoot;
    /// <summary>
    /// Captured in Awake, so IsMainThread is true only on the thread that ran Awake and false on
    /// socket callback threads.
    /// </summary>
    private static Thread mainThread = null;
    /// <summary>
    /// Set false when Update starts a reload and true once the queue drains with no parse in
    /// progress, or on abort. While it is false, addPart fires no per-part PartAddedSignal and
    /// Update broadcasts the growing bounds instead.
    /// </summary>
    private bool m_isOpenOrLoadModelIsCompleted = true;
    /// <summary>
    /// Reused buffer for the current frame's batch of at most 200 parts taken from the front of
    /// waitingPartToAddList.
    /// </summary>
    private List<LDrawPart> tempList = new List<LDrawPart>();
    private static readonly ProfilerMarker s_TempListLoopMarker = new ProfilerMarker("GameWorld.Update TempList Loop");
    private static readonly ProfilerMarker s_AddPartMarker = new ProfilerMarker("GameWorld.AddPart");
    /// <summary>
    /// Parts waiting for a scene object. addPart puts a part back at the end when its model is not
    /// ready, so one part can cycle through many frames before it is placed.
    /// </summary>
    public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();
    /// <summary>
    /// One of the two palette roots that OnHandleBuildingPaletteStyleChanged toggles;
    /// BuildingPalette_v is active when IsUseVerticalBuildingPalette is set, and BuildingPalette_h
    /// otherwise.
    /// </summary>
    public GameObject BuildingPalette_h;
    public GameObject BuildingPalette_v;
    /// <summary>
    /// The map used for lookups, additions and removals. It normally refers to
    /// ldrawPartToDrawableElementDicForFile, but _OnEditingSubModelChanged can point it at a nested
    /// subPartToDEMap, so addPart and RemovePrimitive then act on that nested map.
    /// </summary>
    public Dictionary<LDrawPart, DrawableElement> LDrawPartToDrawableElementDic
    {
        get { return ldrawPartToDrawableElementDic; }
        set { ldrawPartToDrawableElementDic = value; }
    }

    /// <summary>
    /// Compares against the thread recorded in Awake; it is false before Awake has run.
    /// </summary>
    public static bool IsMainThread
    {
        get { return mainThread == Thread.CurrentThread; }
    }

    BrickPalette_Factory _brickPaletteFactory;
    Bucket_Factory _bucketFactory;
    BLStudio _blStudio;
    BLStudioWrapper _blStudioWrapper;
    PaletteDataBase _paletteDatabase;
    IHomeScreenController.Factory _homeScreenFactory;
    IBrickMetaInfoService _brickMetaInfoManager;
    Preferences _preferences;
    IRecentWidgetPreferences _recentWidgetPreferences;
    IHomeScreenPreferences _homeScreenPreferences;
    AssemblyManager _assemblyManager;
    /// <summary>
    /// Static so that the static OnApplicationFocus_static can reload custom physics; both fields
    /// are assigned in Init.
    /// </summary>
    static IConnectivityDatabaseService s_ConnectivityDatabaseService;
    static IColliderDatabaseService s_ColliderDatabaseService;
    IStudioAnalyticsService _studioAnalyticsService;
    TabbarManager _tabbarManager;
    LocalRepository _localRepository;
    StudioPathInfoManager _studioPathInfoManager;
    IBffAccessTokenService _bffAccessTokenService;
    string _appFolderPath;
    string _cachedApplicationDataDirectory;
    IMyCollectionPartsPaletteService _myCollectionPartsPaletteService;
    RecentWidget_Factory _recentWidgetFactory;
    ILoadedFileService _loadedFileService;
    ILEGOSetImportService _setImportService;
    ILEGOSetInfoService _setInfoService;
    SignalBus _signalBus;
    IURLOpener _urlOpener;
    IExternalLinksService _externalLinksService;
    IColorLibrary _colorLibrary;
    INPSService _npsService;

    /// <summary>
    /// Set when the bricks placed during a load differ from the model's total at completion;
    /// cleared to null at the start of every reload. The mismatch is logged and stored here, not
    /// thrown.
    /// </summary>
    internal Exception LastCompletedModelPartsCountException { get; private set; }
    
    public bool IsOnOpenOrLoadingModel { get { return !m_isOpenOrLoadModelIsCompleted; } }
    /// <summary>
    /// Stops ExitStudio from starting a second exit coroutine. Setting it false while
    /// ApplicationExitRoutine runs makes the routine stop closing tabs and end without quitting.
    /// </summary>
    public bool IsOnExitRoutine { get; set; }
    public bool IsHidedGround { get; set; }
    /// <summary>
    /// Set by OnActiveModelModified; the next Update clears it and rebuilds every part object from
    /// the active model.
    /// </summary>
    public bool m_isNeedOpenOrReLoadActiveModel;

    /// <summary>
    /// Set in Awake when a file is already loaded at that point; Start then requests a reload so
    /// the existing file is rebuilt.
    /// </summary>
    bool m_isModeChange;
    /// <summary>
    /// Requests a full rebuild on the next Update, as OnRenderingQualityChanged does. For that
    /// rebuild the progress box reads "Adjusting polygons...", and it is created with false as its
    /// first argument instead of true.
    /// </summary>
    bool m_isNeedReLoad;
    /// <summary>
    /// Running total of bricks placed in the current load, summed from each placed part's
    /// Model.TotalBricks. It is reset when the queue drains, when loading completes, when a new
    /// progress box is created for queued parts, and in ClearAllObjects.
    /// </summary>
    int m_loadCompletedPartsCount;
    /// <summary>
    /// True from FileLoadingSignal until the queue drains or the objects are cleared. It keeps
    /// Update from declaring the load complete while the file is still parsing and no parts have
    /// been queued yet.
    /// </summary>
    public bool m_isOnPreparingOpenLDrawFile;
    /// <summary>
    /// Copy of Time.time refreshed each Update so TimeFromStart can be read statically.
    /// </summary>
    float m_timeFromStart;
    public static float TimeFromStart
    {
        get
        {
            if (Current == null)
                return 0.0f;
            return Current.m_timeFromStart;
        }
    }

    /// <summary>
    /// If it is not assigned in the inspector, addPart loads the "Part" prefab from Resources on
    /// first use.
    /// </summary>
    public GameObject partPrefab;

    private void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
    {
        AddPrimitives(signal.Items);
    }

    /// <summary>
    /// Each item is removed against the signal's step; RemovePrimitive ignores items that are not
    /// parts.
    /// </summary>
    private void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
    {
        foreach (LDrawPrimitive item in signal.Items)
        {
            RemovePrimitive(signal.Step, item);
        }
    }
    
    /// <summary>
    /// Only LDrawPart items are queued; other primitive types never get a scene object here. The
    /// IsModelOptimized result is discarded, and readiness is checked again in addPart.
    /// </summary>
    private void AddPrimitives(IReadOnlyCollection<LDrawPrimitive> primitiveList)
    {
        foreach (LDrawPrimitive primitive in primitiveList)
        {
            var part = primitive as LDrawPart;
            if (part != null)
            {
                ModelLibrary.Instance.IsModelOptimized(part.PartName);
                waitingPartToAddList.Add(part);
            }
        }
    }

    /// <summary>
    /// Backing field of LDrawPartToDrawableElementDic; it may refer to the file map or to a nested
    /// map.
    /// </summary>
    Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDic;
    /// <summary>
    /// File-wide map from each top-level part to its element; each element's subPartToDEMap holds
    /// the next level down. HandleOnPrepareOpenLDrawFile, ClearAllObjects and OnActiveModelModified
    /// empty it and point the active map back at it.
    /// </summary>
    Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDicForFile;

    /// <summary>
    /// Creates the scene object for one part, or returns null. It returns null without requeueing
    /// when the part has no step or belongs to a non-active submodel rendered as a submodel. It
    /// returns null and requeues when the part's model or the original model of a modified flexible
    /// or assembly brick is not optimized, or when physical info is incomplete. Update counts only
    /// non-null results as placed bricks.
    /// </summary>
    public GameObject addPart(LDrawPart part)
    {
        using ( s_AddPartMarker.Auto() ) 
        {
            // A part detached from any step is dropped here, not requeued.
            if (part.ParentStep == null)
                return null;

            // Requeueing spreads loading over frames: Update retries the part in a later batch
            // until the model library reports it ready.
            if (!ModelLibrary.Instance.IsModelOptimized(part.PartName) || !part.Model.IsFullyLoadedWithPhysicalInfo ||
                (part.Model.IsModifiedFlexibleOrAssemblyBrick && !ModelLibrary.Instance.IsModelOptimized(part.Model.OriginalFilename)))
            {
                waitingPartToAddList.Add(part);
                return null;
            }

            // Parts of a submodel rendered as a submodel get no object of their own unless that
            // submodel is the active model. After loading, while a submodel or assembly is being
            // edited, the parent model is told its mesh changed and PartAddedSignal still fires.
            if (part.ParentStep.ParentModel.IsRenderedAsSubModel && part.ParentStep.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
            {
                if (m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                {
                    _signalBus.TryFire(new PartAddedSignal(part));
                    part.ParentStep.ParentModel.notifyMeshModified();
                }

                return null;
            }

            if (part.Model == null)
            {
                part.Model = new LDrawModel();
                part.Model.IsParsed = true;
            }

            if (partPrefab == null)
            {
                partPrefab = Resources.Load("Part") as GameObject;
            }

            // Parenting to this transform is what lets ClearAllObjects and Update find and destroy
            // every part object through childCount.
            GameObject obj = Instantiate(partPrefab, transform);
            obj.transform.name = part.PartName + "_" + part.ColorCode;
            obj.transform.localScale = part.Scale;
            obj.transform.SetLocalPositionAndRotation(part.Position, part.Rotation);
            // The prefab must carry a DrawableElement; draw receives the part and its color code,
            // and the element is then synced with the transform set just above.
            DrawableElement drawableElement = (DrawableElement) obj.GetComponent(typeof(DrawableElement));
            drawableElement.draw(part, part.ColorCode);
            drawableElement.OnUpdatePartTransform();

            // Dictionary.Add throws if the part is already mapped, so a part must pass through
            // here at most once per map until that map is cleared.
            ldrawPartToDrawableElementDic.Add(part, drawableElement);

            // During a load, per-part signals are suppressed; only parts placed after completion
            // announce themselves one by one.
            if (m_isOpenOrLoadModelIsCompleted)
            {
                _signalBus.TryFire(new PartAddedSignal(part));
            }

            // Reapplies the selection callback for a part that was already selected before its
            // object existed.
            if (part.IsSelected && part.onSelectionStateChanged != null)
            {
                part.onSelectionStateChanged.Invoke(part);
            }

            // Only the min and max corners of the model's bounds are transformed and then
            // enclosed. For example, a local box from (0,0,0) to (20,24,20) with a translation of
            // (100,0,0) becomes (100,0,0) to (120,24,20).
            Bounds partBounds = part.Model.Bounds;
            var newBound = new Bounds(part.TransformMatrix.MultiplyPoint(partBounds.min), Vector3.zero);
            newBound.Encapsulate(part.TransformMatrix.MultiplyPoint(partBounds.max));

            // A zero x size marks empty bounds, as set in Awake and OnActiveModelModified, so the
            // first placed part replaces them instead of being merged with a box at the origin.
            if (m_modelBounds.size.x == 0.0f)
            {
                m_modelBounds = newBound;
            }
            else
            {
                m_modelBounds.Encapsulate(newBound);
            }

            return obj;
        }
    }

    /// <summary>
    /// Union of the bounds of all parts placed in the current load. While the load runs, Update
    /// sends it in ModelBoundsUpdatedSignal once its x size is positive.
    /// </summary>
    private Bounds m_modelBounds;

    /// <summary>
    /// Subscribes to preference, file-service, submodel-editing and signal-bus events; OnDestroy
    /// removes the same set, so a handler added here must also be removed there. It also creates
    /// the recent widget when that widget is not hidden and none exists yet.
    /// </summary>
    void initEventHandler()
    {
        _preferences.Appearance.BackGroundColor.ValueChanged += OnViewportBackgroundColorChanged;
        _preferences.Appearance.OutlineEdge.ValueChanged += OnOutlineEdgeChanged;
        _preferences.Appearance.RenderingQuality.ValueChanged += OnRenderingQualityChanged;
        _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged += OnHandleBuildingPaletteStyleChanged;

        _loadedFileService.FileChanged += OnActiveModelModified;
        _loadedFileService.ActiveModelChanged += OnActiveModelModified;

        SubModelEditingManager.Instance.onEditingSubModelChanged += OnEditingSubModelChanged;

        if (!_recentWidgetPreferences.IsHidden.Value && RecentWidget.Current == null)
        {
            _recentWidgetFactory.Create();
        }

        _preferences.Appearance.UseMaxFrameRate60.ValueChanged += HandleMaxFrameRateChanged;

        _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);

        _signalBus.Subscribe<AllFilesClosedSignal>(ClearAllObjects);
        _signalBus.Subscribe<FileLoadingSignal>(HandleOnPrepareOpenLDrawFile);
        _signalBus.Subscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);
    }

    /// <summary>
    /// Runs when a file starts loading. It resets the active map to the empty file map and shows
    /// the parsing progress box before any parts are queued.
    /// </summary>
    void HandleOnPrepareOpenLDrawFile()
    {
        // Clearing the file map and pointing the active reference back at it also drops any nested
        // map that was active for submodel editing.
        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        
        m_isOnPreparingOpenLDrawFile = true;
        ProgressBox.Instance(!m_isNeedReLoad, true, 13);
        ProgressBox.current.Text = "Parsing a file...";
    }

    /// <summary>
    /// Handles AllFilesClosedSignal and aborted loads: destroys part objects and reference images,
    /// empties the maps and resets the load counters. Destroy is deferred to the end of the frame,
    /// so childCount does not shrink during the loop and every child is visited.
    /// </summary>
    void ClearAllObjects()
    {
        if (transform.childCount != 0) //if we got objects
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            // Clears whichever map is active, which may be a nested one; the file map is cleared
            // below in every case.
            Current.LDrawPartToDrawableElementDic.Clear();
        }
        _referenceImageRoot.ClearAllReferenceImages();
        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_loadCompletedPartsCount = 0;
        m_isOnPreparingOpenLDrawFile = false;
    }

    /// <summary>
    /// Clears the search keyword of both the insert and replace palettes before switching which
    /// palette root is active. Start also calls it once to apply the saved layout.
    /// </summary>
    void OnHandleBuildingPaletteStyleChanged()
    {
        if(BuildingPalettePanel_Insert.Current != null)
        {
            BuildingPalettePanel_Insert.Current.SearchKeyword ="";
        }

        if(BuildingPalettePanel_Replace.Current != null)
        {
            BuildingPalettePanel_Replace.Current.SearchKeyword ="";
        }
        if (_preferences.LayoutInfo.IsUseVerticalBuildingPalette)
        {
            BuildingPalette_h.SetActive(false);
            BuildingPalette_v.SetActive(true);
        }
        else
        {
            BuildingPalette_v.SetActive(false);
            BuildingPalette_h.SetActive(true);
        }
    }

    /// <summary>
    /// Mirrors initEventHandler. It also closes the file-open listener, which ends any pending
    /// accept, and writes the palette folders to local storage.
    /// </summary>
    void OnDestroy()
    {
        _preferences.Appearance.BackGroundColor.ValueChanged -= OnViewportBackgroundColorChanged;
        _preferences.Appearance.OutlineEdge.ValueChanged -= OnOutlineEdgeChanged;
        _preferences.Appearance.RenderingQuality.ValueChanged -= OnRenderingQualityChanged;
        _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged -= OnHandleBuildingPaletteStyleChanged;
        
        _loadedFileService.FileChanged -= OnActiveModelModified;
        _loadedFileService.ActiveModelChanged -= OnActiveModelModified;
        
        SubModelEditingManager.Instance.onEditingSubModelChanged -= OnEditingSubModelChanged;

        _preferences.Appearance.UseMaxFrameRate60.ValueChanged -= HandleMaxFrameRateChanged;

        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);

        _signalBus.TryUnsubscribe<AllFilesClosedSignal>(ClearAllObjects);
        _signalBus.TryUnsubscribe<FileLoadingSignal>(HandleOnPrepareOpenLDrawFile);
        _signalBus.TryUnsubscribe<FileLoadingProgressChangedSignal>(OnFileLoadingProgressChanged);

        if (socketForFileOpen != null)
        {
            socketForFileOpen.Close();
            socketForFileOpen = null;
        }

        _paletteDatabase.writeFolderToLocal();
    }

    /// <summary>
    /// Forwards parsing progress to the progress box while one is showing; otherwise the update is
    /// ignored.
    /// </summary>
    void OnFileLoadingProgressChanged(FileLoadingProgressChangedSignal signal)
    {
        if(ProgressBox.current != null)
        {
            ProgressBox.current.CurrentCount = signal.Progress;
            ProgressBox.current.TotalCount = signal.Total;
            ProgressBox.current.Text = signal.Text;
        }
    }

    /// <summary>
    /// Runs on file and active-model changes. It empties the mapping and pending parts, marks the
    /// bounds empty and flags Update to rebuild; the old scene objects are destroyed later, in
    /// Update.
    /// </summary>
    void OnActiveModelModified()
    {
        ldrawPartToDrawableElementDicForFile.Clear();
        LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_isNeedOpenOrReLoadActiveModel = true;

        // Pending parts of the previous model are dropped so they are not placed into the new one.
        waitingPartToAddList.Clear();//clear first
        m_modelBounds.size = Vector3.zero;
    }

    /// <summary>
    /// Applies the new quality level and library mode, empties the model cache and invalidates the
    /// sub-part models of every submodel in every open file; m_isNeedReLoad then makes the next
    /// Update rebuild all parts. Start calls it with the stored value as both arguments to apply
    /// the saved setting.
    /// </summary>
    void OnRenderingQualityChanged(int prevValue, int newValue)
    {
        //render mode changed...
        QualitySettings.SetQualityLevel(newValue);
        LDrawPathLibrary.Instance.LibraryMode = newValue;
        ModelLibrary.Instance.clearModelLibrary();
        m_isNeedReLoad = true;

        foreach (var ldrawFile in _tabbarManager.OpenedLDrawFileList)
        {
            foreach (var model in ldrawFile.SubModels)
            {
                model.InvalidateSubPartsModel();
            }
        }
    }

    /// <summary>
    /// Sets the outline colors and the transparent edge material for both DrawableElement and
    /// Ins_DrawableElement. With outlines off, edges are faint and the material uses the
    /// alpha-blend keyword with depth writes off; with outlines on, edges are darker and it uses
    /// the premultiplied-alpha keyword. Any change to one material set must be repeated for the
    /// other.
    /// </summary>
    void OnOutlineEdgeChanged(bool prevValue, bool newValue)
    {
        if (newValue == false)
        {
            _colorLibrary.SetAppColorOverride(AppColor.Key_Color_Outline_Normal, new Color(0, 0, 0, 0.05f));
            _colorLibrary.SetAppColorOverride(AppColor.Key_Color_Outline_BlackBrick, new Color(1, 1, 1, 0.03f));
            _colorLibrary.SetAppColorOverride(AppColor.Key_Color_Outline_Transparent, new Color(0, 0, 0, 0.01f));

            DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 2);
            DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
            DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0);//normal is 1 but i wanted
            DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_Transparent);
            DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");

            Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 2);
            Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0); //normal is 1 but i wanted
            Ins_DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_Transparent);
            Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");
        }
        else
        {
            _colorLibrary.SetAppColorOverride(AppColor.Key_Color_Outline_Normal, new Color(0.1f, 0.1f, 0.1f, 0.35f));
            _colorLibrary.SetAppColorOverride(AppColor.Key_Color_Outline_BlackBrick, new Color(0.2f, 0.2f, 0.2f, 0.35f));
            _colorLibrary.SetAppColorOverride(AppColor.Key_Color_Outline_Transparent, new Color(0f, 0f, 0f, 0.05f));

            DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3);
            DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
            DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_Transparent);
            DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");

            Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3);
            Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
            Ins_DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_Transparent);
            Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        }

        // The tint colors are read back from the color library after the overrides above, so both
        // branches feed this common step.
        DrawableElement.EdgeMaterial.SetColor("_TintColor", _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_Normal));
        DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_BlackBrick));

        Ins_DrawableElement.EdgeMaterial.SetColor("_TintColor", _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_Normal));
        Ins_DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", _colorLibrary.GetAppColor(AppColor.Key_Color_Outline_BlackBrick));
    }

    /// <summary>
    /// The new color is not passed on; each viewport is asked to reconfigure its own background.
    /// </summary>
    void OnViewportBackgroundColorChanged(Color prevColor, Color newColor)
    {
        foreach (var viewport in ViewportsManager.Instance.ViewportList)
        {
            viewport.reConfigureBackgroundColor();
        }
    }

    /// <summary>
    /// Initializes subsystems in a fixed order, updating step before each stage so the error
    /// message shows how far startup got; step is 0 only on success. Any exception opens a dialog
    /// whose branches either back up the cache directory and launch the patcher, open the help
    /// link, or quit without the invitation dialog.
    /// </summary>
    void Start()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        Debug.Log("Initializing... ");

        var step = -1;
        try
        {
            //set static variable
            Ins_DrawableElement.IsForInsMode = false;
            step = -2;
            step = -3;
            var rOP = _preferences.RecentlyOpenedModels;
            step = -4;

            // Lets the connectivity manager listen on the same signal bus this class uses.
            GlobalConnectivityManager.Instance.initEventListenerForGameWorld(_signalBus);

            //DB building ins
            _ = Ins_StepItemDataManager.Instance;

            //handler registration
            initEventHandler();
            // The palette style and rendering quality handlers are called directly once so that
            // the saved preferences take effect at startup.
            OnHandleBuildingPaletteStyleChanged();
            OnRenderingQualityChanged(_preferences.Appearance.RenderingQuality.Value, _preferences.Appearance.RenderingQuality.Value);
            step = -5;

            // This must follow the OnRenderingQualityChanged call above, which always sets
            // m_isNeedReLoad to true; here it is overwritten so that only the mode-change case
            // rebuilds.
            if (m_isModeChange)
            {
                m_isNeedReLoad = true;
            }
            else
            {
                m_isNeedReLoad = false;
            }
            OnOutlineEdgeChanged(_preferences.Appearance.OutlineEdge.Value, _preferences.Appearance.OutlineEdge.Value);
            step = -6;

            // The discarded reads force these properties to be evaluated here, inside the try, so
            // a failure in any of them is caught and reported with its step code.
            _ = _paletteDatabase.ActiveBuildingPalette;
            step = -7;

            SecurityPlayerPrefs.init();
            step = -8;

            _ = PriviNexManager.Instance;
            step = -9;

            _ = PartIdInfoManager.Instance;
            step = -10;

            _ = CoupledBrickManager.Instance;
            step = -11;

            _ = BLCurrencyInfoManager.Instance;
            step = -12;

            _ = RenderManager.Instance;
            step = -13;

            _ = LDrawPathLibrary.Instance;
            step = -14;

            // On the first run only, the flag is cleared and the quality level is chosen
            // automatically; assigning the preference value may trigger OnRenderingQualityChanged
            // through the handler registered above.
            if (_preferences.BLStudioConfig.IsTheFirstRun)
            {
                _preferences.BLStudioConfig.IsTheFirstRun = false;
                /* Initialize quality for the very first run */
                _preferences.Appearance.RenderingQuality.Value = AutoDetectGraphicPerformance.getAutoChooseQualityLevel();
            }
            step = -19;

            // The file-open listener runs only in the macOS player and the macOS editor.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                StartCoroutine(coRoutineForFileOpen());
            }

            // Awake sets isReadyToShowWelcomeScreen only when no file was loaded yet, so a mode
            // change skips the recovery, license and home-screen flow.
            if (isReadyToShowWelcomeScreen)
            {
                StartStudio();
            }

            step = 0;
        }
        catch (Exception e)
        {
            Debug.Log(e.StackTrace);
            Debug.LogException(e);

            var message = $"Failed to initialize Studio({step}). \nYou can close the app or start the troubleshooting process.";
            Debug.LogError(message);
            // Choosing Troubleshoot opens a second window: More Info opens the help page, submit
            // with yes backs up the cache and relaunches through the patcher, and submit with no
            // or cancel quits. Cancel in the first dialog also quits.
            YesNoWindow.Instantiate(message, "Failed to initialize Studio", "Troubleshoot", "Cancel", false, 0).OnSubmit += (bool isYes) =>
            {
                if (isYes)
                {
                    var win = FailedToInitializeTroubleShootWindow.Instantiate();
                    win.onMoreInfo += () =>
                    {
                        _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.FailToInitializePage, out string url);
                        _urlOpener.OpenURL(url);
                    };
                    win.onSubmit += yesNo =>
                    {
                        if (yesNo)
                        {
                            BackupAndCleanAppCachedDirectory();
                        }
                        else
                        {
                            ExitWithoutNPS();
                        }
                    };
                    win.onCancel += () =>
                    {
                        ExitWithoutNPS();
                    };
                }
                else
                {
                    ExitWithoutNPS();
                }
            };
        }
    }

    /// <summary>
    /// Moves every subfolder of the cached app-data directory into a new folder under the backup
    /// directory, then launches the patcher and quits. The folder name is
    /// year_month_day_hour_minute_second with no zero padding, followed by a directory separator,
    /// so two backups started in the same second share one folder.
    /// </summary>
    private void BackupAndCleanAppCachedDirectory()
    {
        //Backup folder name: year_month_day_hour_minute_second
        string backupDirPath = string.Format("{0}{1}_{2}_{3}_{4}_{5}_{6}{7}",
            _studioPathInfoManager.CachedAppDataBackupDirectory, DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second,
            Path.DirectorySeparatorChar);

        if (!Directory.Exists(backupDirPath))
        {
            Directory.CreateDirectory(backupDirPath);
        }

        FileIOUtility.MoveSubFolders(_cachedApplicationDataDirectory, backupDirPath);

        launchPatcherAndExit();
    }

    /// <summary>
    /// Listening socket for file-open requests, or null when not listening. OnDestroy and
    /// ApplicationExitRoutine close it and set it to null.
    /// </summary>
    Socket socketForFileOpen;

    private void callback_AcceptFileOpenMessage(IAsyncResult ar)
    {
        // Accept runs in a socket callback. Closing the listening socket, as OnDestroy and the
        // exit routine do, ends a pending accept with ObjectDisposedException (on .NET, SocketException).
        var serverSocket = (Socket) ar.AsyncState;
        try
        {
            // Each accepted connection gets its own 1024-byte buffer and a single receive; nothing
            // further is read from that connection.
            var workingSocket = serverSocket.EndAccept(ar);
            var asyncObject = new AsyncObject(1024);
            asyncObject.WorkingSocket = workingSocket;
            workingSocket.BeginReceive(asyncObject.Buffer, 0, asyncObject.Buffer.Length, SocketFlags.None,
                callback_ReceiveFileOpenMessage, asyncObject);
        }
        catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
        {
            // On this path isFileOpenMessageDone stays false, so the coroutine never issues
            // another accept.
            return; // when serverSocket is closed
        }
    }

    /// <summary>
    /// Parses a message of double-quoted file names, each followed by a comma. The text ends at the
    /// first zero byte, or at the end of the buffer, and is decoded as UTF-8. A name runs from an
    /// opening quote to a quote followed immediately by a comma. For example, "a.ldr","b io",
    /// yields a.ldr and b io; a last name without its trailing comma is dropped, and anything
    /// outside quotes is skipped.
    /// </summary>
    List<string> splitFileOpenMessage(byte[] buffer)
    {
        var splitFilenameList = new List<string>();
        int messageLength = 0;
        // The buffer is zero-filled when created, so the bytes after the received message act as
        // the terminator.
        while (messageLength < buffer.Length)
        {
            if (buffer[messageLength] == 0)
                break;
            messageLength++;
        }
        string message = System.Text.Encoding.UTF8.GetString(buffer, 0, messageLength);

        var startIndex = 0;
        var isInCvs = false;
        for (int i = 0; i < message.Length; i++)
        {
            if (isInCvs)
            {
                // A quote not followed by a comma, or at the very end of the text, is kept as part
                // of the name.
                if (message[i].Equals('"') && message.Length > i + 1)
                {
                    if (message[i + 1].Equals(','))
                    {
                        var splitFilename = message.Substring(startIndex + 1, i - startIndex - 1);
                        splitFilenameList.Add(splitFilename);
                        isInCvs = false;
                    }
                }
            }
            else
            {
                if (message[i].Equals('"'))
                {
                    startIndex = i;
                    isInCvs = true;
                }
            }
        }
        return splitFilenameList;
    }

    /// <summary>
    /// Runs on a socket callback thread. It appends the parsed names to filesFromMessage, which
    /// Update polls on the main thread, then sets isFileOpenMessageDone so the coroutine starts the
    /// next accept. A zero-length receive adds nothing but still releases the loop.
    /// </summary>
    private void callback_ReceiveFileOpenMessage(IAsyncResult ar)
    {
        var asyncObject = (AsyncObject) ar.AsyncState;
        int receiveLength = asyncObject.WorkingSocket.EndReceive(ar);

        if (receiveLength > 0)
        {
            var messageFilenameList = splitFileOpenMessage(asyncObject.Buffer);
            foreach (var filename in messageFilenameList)
            {
                filesFromMessage.Add(filename);
            }
        }

        isFileOpenMessageDone = true;
    }

    /// <summary>
    /// Binds a TCP listener to a loopback port chosen by the system (port 0) and writes that port
    /// number to a text file so another process can find it. Setup errors close the socket, are
    /// logged and rethrown, which ends the coroutine. It then loops forever, waiting in 0.1 s steps
    /// while a connection is being served and starting the next accept once the previous one has
    /// finished.
    /// </summary>
    IEnumerator coRoutineForFileOpen()
    {
        var ip = new IPEndPoint(IPAddress.Loopback, 0);
        socketForFileOpen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
        socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 3000);

        try
        {
            socketForFileOpen.Bind(ip);
            socketForFileOpen.Listen(100);
            int port = ((IPEndPoint) socketForFileOpen.LocalEndPoint).Port;

            string directory = "/var/tmp/blstudio/";
            string path = directory + "launcherPort.txt";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.UTF8, 1024);

            sw.WriteLine(port);
            sw.Close();
        }
        catch (Exception e)
        {
            socketForFileOpen.Close();
            socketForFileOpen = null;
            Debug.LogException(e);
            throw e;
        }

        while (true)
        {
            if (!isFileOpenMessageDone)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                // This branch does not yield; the next pass yields because the flag is now false
                // until the receive callback sets it again.
                isFileOpenMessageDone = false;
                socketForFileOpen.BeginAccept(callback_AcceptFileOpenMessage, socketForFileOpen);
                Debug.Log("Ready to get file open requests ...");
            }
        }
    }

    /// <summary>
    /// Replaces the restriction with the given parts and reapplies enable states; an empty
    /// collection has the same effect as no restriction.
    /// </summary>
    public void SetToEnableParts(ICollection<LDrawPart> parts)
    {
        if (_enabledPartsSet != null)
        {
            _enabledPartsSet.Clear();
        }
        else
        {
            _enabledPartsSet = new HashSet<LDrawPart>();
        }

        foreach (var part in parts)
            _enabledPartsSet.Add(part);

        _OnEditingSubModelChanged();
    }

    /// <summary>
    /// Returns early when there is no restriction, so no refresh runs.
    /// </summary>
    public void ClearEnableParts()
    {
        if (_enabledPartsSet == null || _enabledPartsSet.Count == 0)
            return;

        _enabledPartsSet.Clear();
        _OnEditingSubModelChanged();
    }

    /// <summary>
    /// Any change of the edited submodel drops the restriction first. When a restriction existed,
    /// _OnEditingSubModelChanged runs twice: once inside ClearEnableParts and once here.
    /// </summary>
    private void OnEditingSubModelChanged()
    {
        ClearEnableParts();
        _OnEditingSubModelChanged();
    }

    /// <summary>
    /// Recomputes which elements are enabled and where the active map points. If nothing is edited:
    /// file map, all elements enabled under the restriction. If only an assembly is edited: its
    /// element is enabled, the others disabled, and the map moves to its subPartToDEMap. If a
    /// submodel is edited: the map walks down the history. If an assembly is also edited: all
    /// top-level elements are disabled and only the assembly inside the walked map is enabled.
    /// </summary>
    private void _OnEditingSubModelChanged()
    {
        var history = SubModelEditingManager.Instance.EditingPartHistoryList;
        var hashSet = _enabledPartsSet;
        // An empty set means no restriction; null is passed on in that case.
        if (hashSet != null && hashSet.Count == 0)
            hashSet = null;

        if (SubModelEditingManager.Instance.EditingPart == null)
        {
            LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
            if (_assemblyManager.EditingPart != null)
            {
                foreach (var it in ldrawPartToDrawableElementDicForFile)
                {
                    var partKey = it.Key;
                    var drawObject = it.Value;

                    if(drawObject == null)
                        continue;

                    if (partKey == _assemblyManager.EditingPart)
                    {
                        drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable);
                        LDrawPartToDrawableElementDic = drawObject.subPartToDEMap;
                    }
                    else
                    {
                        drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
                    }
                }
            }
            else
            {
                foreach (DrawableElement drawObject in ldrawPartToDrawableElementDicForFile.Values)
                    drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, null, hashSet);
            }
        }
        else if (history != null)
        {
            // Descends one nested map per history entry: with history [A, B], the map becomes A's
            // subPartToDEMap and then B's map inside it. If an entry is not found at the current
            // level, the map stays at that level.
            var pToDEMap = ldrawPartToDrawableElementDicForFile;
            for (var i = 0; i < history.Count; i++)
            {
                foreach (var part in pToDEMap.Keys)
                {
                    if (part == history[i])
                    {
                        pToDEMap = pToDEMap[part].subPartToDEMap;
                        break;
                    }
                }

                LDrawPartToDrawableElementDic = pToDEMap;
            }

            if (_assemblyManager.EditingPart == null)
            {
                foreach (KeyValuePair<LDrawPart, DrawableElement> it in ldrawPartToDrawableElementDicForFile)
                {
                    var partInMap = it.Key;
                    DrawableElement drawObject = it.Value;
                    if(drawObject == null)
                        continue;

                    // Only the top-level ancestor of the edited chain stays enabled; it receives
                    // the history and the restriction, and every other top-level element is
                    // disabled.
                    if (partInMap == history[0])
                    {
                        drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, history, hashSet);
                    }
                    else
                    {
                        drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<LDrawPart, DrawableElement> it in ldrawPartToDrawableElementDicForFile)
                {
                    if(it.Value == null)
                        continue;

                    it.Value.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
                }

                // Captured before the loop because the loop may reassign
                // LDrawPartToDrawableElementDic while iterating the map it started with.
                var targetDic = LDrawPartToDrawableElementDic;
                foreach (KeyValuePair<LDrawPart, DrawableElement> it in targetDic)
                {
                    LDrawPart partInMap = it.Key;
                    DrawableElement drawObject = it.Value;
                    if(drawObject == null)
                        continue;

                    if (partInMap == _assemblyManager.EditingPart)
                    {
                        drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable);
                        LDrawPartToDrawableElementDic = drawObject.subPartToDEMap;
                    }
                    else
                    {
                        drawObject.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
                    }
                }
            }
        }
        
        // Called after every enable-state change here so that collision state follows the new
        // enabled set.
        DrawableElement.UpdateCollisionStateGlobal();
    }

    /// <summary>
    /// Logs the active model's brick count as an analytics action, or just the method name when
    /// there is no file. It then clears the current open directory and fires FileFullyLoadedSignal,
    /// which openFileCoroutine waits for before opening the next queued file.
    /// </summary>
    private void NotifyCompleteOpenModel(LDrawFile loadedFile)
    {
        var totalBrick = loadedFile?.ActiveModel.TotalBricks.ToString();
        var content = totalBrick ?? "";
        var action = string.IsNullOrEmpty(content) ? "NotifyCompleteOpenModel" : "NotifyCompleteOpenModel: " + content;
        _studioAnalyticsService.LogAction(action);

        LDrawPathLibrary.Instance.CurrentOpenDirectoryPath = null;

        _signalBus.TryFire<FileFullyLoadedSignal>();
    }

    /// <summary>
    /// Per-frame driver, in this order: start the open coroutines, place one batch of queued parts
    /// and update progress, detect load completion, handle an abort, then begin a requested
    /// rebuild. Because the rebuild is queued last, its parts are first placed in the next frame.
    /// </summary>
    void Update()
    {
        m_timeFromStart = Time.time;
        if (m_isFirstUpdate)
        {
            m_isFirstUpdate = false;
            StartCoroutine("openFileCoroutine");
        }

        _preferences.checkFullScreen();

        // messageCoroutineStarted prevents a second copy while one is already waiting.
        if (!messageCoroutineStarted && filesFromMessage.Count > 0)
        {
            StartCoroutine("openFileFromMessageCoroutine");
        }

        if (waitingPartToAddList.Count != 0)
        {
            if (ProgressBox.current == null)
            {
                // Parts queued with no progress box showing get a new box and a counter that
                // starts from zero.
                ProgressBox.Instance(false, false, 13);
                m_loadCompletedPartsCount = 0;
            }

            // All four counters start from the bricks already placed in this load.
            // addedStepPartCount and loadedPartCount feed the "Loading parts" display;
            // addedStepPartCount2 and renderedCount feed the "Rendering parts" display.
            int addedStepPartCount = m_loadCompletedPartsCount;
            int loadedPartCount = m_loadCompletedPartsCount;
            int addedStepPartCount2 = m_loadCompletedPartsCount;
            int renderedCount = m_loadCompletedPartsCount;

            tempList.Clear();
            // At most 200 parts per frame: for example, 450 queued parts are handled as 200, 200
            // and 50 over three frames, plus any parts addPart puts back.
            if (waitingPartToAddList.Count > 200)
            {
                tempList.AddRange(waitingPartToAddList.GetRange(0, 200));
                waitingPartToAddList.RemoveRange(0, 200);
            }
            else
            {
                tempList.AddRange(waitingPartToAddList);
                waitingPartToAddList.Clear();
            }

            // Parts still queued after this batch add one each to both totals.
            addedStepPartCount += waitingPartToAddList.Count; // added steps part count
            addedStepPartCount2 += waitingPartToAddList.Count;

            using ( s_TempListLoopMarker.Auto() ) 
            {
                for (var no = 0; no < tempList.Count; no++)
                {
                    // A placed part adds its model's TotalBricks to every counter and to the
                    // running load total.
                    if (addPart(tempList[no]) != null)
                    {
                        if (ProgressBox.current != null)
                        {
                            int totalPartsCount = tempList[no].Model.TotalBricks;
                            m_loadCompletedPartsCount += totalPartsCount;
                            loadedPartCount += totalPartsCount;
                            addedStepPartCount += totalPartsCount;
                            addedStepPartCount2 += totalPartsCount;
                            renderedCount += totalPartsCount;
                        }
                    }
                    else
                    {
                        if (ProgressBox.current != null)
                        {
                            // A part not yet placed whose model is loaded adds its partial
                            // progress from GetLoadProgress; a part whose model is not loaded adds
                            // one to the totals only.
                            if (ModelLibrary.Instance.isModelLoaded(tempList[no].PartName))
                            {
                                int valuePerStep;
                                int loadedPartCountPerStep;

                                tempList[no].Model.GetLoadProgress(out valuePerStep, out loadedPartCountPerStep);

                                addedStepPartCount += valuePerStep;
                                loadedPartCount += loadedPartCountPerStep;
                                addedStepPartCount2 += valuePerStep;
                            }
                            else
                            {
                                addedStepPartCount++;
                                addedStepPartCount2++;
                            }
                        }
                    }
                }
            }

            if (ProgressBox.current != null)
            {
                // Loading is shown while the totals exceed the loaded bricks. For example,
                // starting from 3 placed bricks, with 10 parts left in the queue and a batch
                // placing 5 one-brick parts: totals 3+10+5 = 18, loaded 3+5 = 8, so the box shows
                // Loading 8 of 18.
                if (addedStepPartCount > loadedPartCount)
                {
                    ProgressBox.current.TotalCount = addedStepPartCount;
                    ProgressBox.current.CurrentCount = loadedPartCount;
                    ProgressBox.current.Text = "Loading parts...";
                }
                else
                {
                    ProgressBox.current.TotalCount = addedStepPartCount2;
                    ProgressBox.current.CurrentCount = renderedCount;
                    ProgressBox.current.Text = "Rendering parts...";
                }
            }

            // Queue drained: the brick count is captured for the completion check and the counter
            // reset, and preparation ends so the completion step below can run in this same frame.
            if (waitingPartToAddList.Count == 0)
            {
                _lastCompletedModelLoadedPartsCount = m_loadCompletedPartsCount;
                m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;

                if (ProgressBox.current != null)
                {
                    ProgressBox.current.Complete();
                }
            }
            else if (m_isOpenOrLoadModelIsCompleted == false && m_modelBounds.size.x > 0.0f) //complete to send first vertices that we can see for Camera fit
            {
                // Sends the bounds gathered so far on every frame of a load that still has parts
                // queued; the signal stops once the queue is empty.
                _signalBus.TryFire(new ModelBoundsUpdatedSignal(m_modelBounds));
            }
        }

        // Completion needs an unfinished load, an empty queue and no parse in progress; because it
        // sets the flag, it runs once per load.
        if (m_isOpenOrLoadModelIsCompleted == false &&
            waitingPartToAddList.Count == 0 &&
            !m_isOnPreparingOpenLDrawFile)
        {
            m_isOpenOrLoadModelIsCompleted = true; //load is complete.
            m_loadCompletedPartsCount = 0;

            // The expected total expands user-level submodels into their bricks. A mismatch with
            // the placed count is logged and stored in LastCompletedModelPartsCountException
            // rather than thrown.
            var loadedTotalPartsCount = _loadedFileService.LoadedFile?.ActiveModel != null ? GetTotalBricksIncludingAssemblies(_loadedFileService.LoadedFile.ActiveModel) : 0;
            if (_loadedFileService.LoadedFile?.ActiveModel != null && _lastCompletedModelLoadedPartsCount != loadedTotalPartsCount)
            {
                var sbLog= new StringBuilder();
                sbLog.AppendLine($"File {_loadedFileService.LoadedFile.ActiveModel.FileName} has loaded part count issue.");
                sbLog.AppendLine($"Loaded part count: {_lastCompletedModelLoadedPartsCount}.");
                sbLog.AppendLine($"Model total part count: {loadedTotalPartsCount}.");
                LastCompletedModelPartsCountException = new Exception(sbLog.ToString());
                Debug.LogException(LastCompletedModelPartsCountException);
            }

            if (ProgressBox.current != null)
                ProgressBox.current.Complete();

            // Reapplies submodel, assembly and restriction enable state now that every element
            // exists.
            OnEditingSubModelChanged();

            if (_loadedFileService.LoadedFile != null)
            {
                NotifyCompleteOpenModel(_loadedFileService.LoadedFile);
            }
            StartCoroutine(OnAfterCompleteOpenModelCo());

            // Resumes the render queue that the rebuild paused when it started.
            if (RenderManager.Instance.IsQueuePausedByFileLoad)
            {
                RenderManager.Instance.IsQueuePausedByFileLoad = false;
                RenderManager.Instance.CheckAndResume_PauseQueueBy();
            }
        }

        // An abort from the progress box during parsing or loading stops the queue, destroys the
        // abort objects, closes the loading tab, clears the scene and rolls back the loaded file.
        // Afterwards the home screen opens if no files remain; otherwise the last open file's tab
        // is clicked.
        if (ProgressBox.current != null && ProgressBox.current.IsAborted)
        {
            if (m_isOnPreparingOpenLDrawFile || m_isOpenOrLoadModelIsCompleted == false)
            {
                m_isOpenOrLoadModelIsCompleted = true;
                waitingPartToAddList.Clear();

                // Failures while closing the tab are logged so that the clearing and rollback
                // below still run.
                try
                {
                    Tabbar.Current.OpenedTabMap.TryGetValue(_loadedFileService.LoadedFile, out var tabItem);
                    for (int i = 0; i < abortGameObjectList.Count; i++)
                    {
                        Destroy(abortGameObjectList[i]);
                    }
                    abortGameObjectList.Clear();

                    if (tabItem)
                    {
                        tabItem.close(true);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                ProgressBox.current.Complete();
                ClearAllObjects();

                // Rolling Back tabItem data, _blStudio.LoadedFile
                _blStudio.CancelFileOpen();
                _blStudio.ClearLoadedFile();
                
                if (_tabbarManager.OpenedLDrawFileList.Count == 0)
                {
                    _signalBus.Fire(new AllFilesClosedSignal());
                    _homeScreenFactory.Create();
                }
                else
                {
                    Tabbar.Current.OpenedTabMap[_tabbarManager.OpenedLDrawFileList[_tabbarManager.OpenedLDrawFileList.Count - 1]].OnClick();
                }
            }
        }

        // The rest of Update runs only when a rebuild was requested by a file change, a mode
        // change or a quality change.
        if (!m_isNeedOpenOrReLoadActiveModel && !m_isNeedReLoad)
            return;

        //When enter here, the status is not completed for a model to be loaded.
        //The render mode value should be changed before here.(just update m_isNeedReLoad)
        m_isOpenOrLoadModelIsCompleted = false;
        m_isNeedOpenOrReLoadActiveModel = false;
        m_isOnPreparingOpenLDrawFile = false;
        // The count and the stored error are reset so the completion check measures only this
        // load.
        _lastCompletedModelLoadedPartsCount = 0;
        LastCompletedModelPartsCountException = null;

        //open progress bar
        ProgressBox.Instance(!m_isNeedReLoad, true, 13);
        if (m_isNeedReLoad)
        {
            ProgressBox.current.Text = "Adjusting polygons...";
        }
        else
        {
            ProgressBox.current.Text = "Parsing a file...";
        }

        // Cleared only after it has chosen the progress box argument and text above.
        m_isNeedReLoad = false;

        SelectionManager.Instance.clearSelection();

        // Part objects are destroyed and the active map cleared; unused assets are then unloaded
        // and a garbage collection forced to free the previous meshes.
        if (transform.childCount != 0) //if we got objects
        {
            NGUITools.DestroyChildren(transform);
            Current.LDrawPartToDrawableElementDic.Clear();
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        _referenceImageRoot.ClearAllReferenceImages();

        if (_loadedFileService.LoadedFile != null)
        {
            // The render queue stays paused until the completion step resumes it.
            if (!RenderManager.Instance.IsQueuePausedByFileLoad)
            {
                RenderManager.Instance.PauseQueueByFileLoad();
            }
            // Every part in every step of the active model is queued; Update places them over the
            // following frames.
            foreach (var step in _loadedFileService.LoadedFile.ActiveModel.Steps)
            {
                AddPrimitives(step.SubPrimitives);
            }
            _referenceImageRoot.LoadReferenceImagesFromOpenFile();
        }
    }

    /// <summary>
    /// Counts bricks recursively: a part counts as 1 unless its model is a user-level submodel, in
    /// which case that submodel's own count is added. For example, 2 bricks plus one reference to a
    /// submodel of 3 bricks gives 5; a submodel referenced twice is counted twice. Primitives that
    /// are not parts are not counted, and a null model gives 0.
    /// </summary>
    private int GetTotalBricksIncludingAssemblies(LDrawModel model)
    {
        if(model == null)
            return 0;
        var cnt = 0;

        foreach (var ldrawStep in model.Steps)
        {
            foreach (var bPart in ldrawStep.SubPrimitives.OfType<LDrawPart>())
            {
                if (bPart.Model is { IsUserLevelSubModel: true })
                {
                    cnt += GetTotalBricksIncludingAssemblies(bPart.Model);
                }
                else
                {
                    ++cnt;
                }
            }
        }

        return cnt;
    }

    IEnumerator OnAfterCompleteOpenModelCo()
    {

        yield return null; // At this point, the mesh has been rendered.
        yield return null; // Mouse over event ignorance after file open

        // Runs only after both frame waits above.
        CheckUseCollision();
    }

    /// <summary>
    /// Resets collision for every unselected part in the active map, which may be a nested map;
    /// selected parts keep their current setting.
    /// </summary>
    public void CheckUseCollision()
    {
        foreach (var it in ldrawPartToDrawableElementDic)
        {
            if (!it.Key.IsSelected)
            {
                it.Value.SetUseCollisionRecursively(null);
            }
        }

        DrawableElement.UpdateCollisionStateGlobal();
    }

    /// <summary>
    /// Ignores primitives that are not parts. For a part of a non-active submodel rendered as a
    /// submodel, no object is destroyed, and PartRemovedSignal fires only after loading while a
    /// submodel or assembly is being edited. Otherwise the part's object is destroyed and
    /// PartRemovedSignal fires, even when no object was found.
    /// </summary>
    private void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
    {
        if (!(primitive is LDrawPart))
            return;
        LDrawPart ldrawPart = primitive as LDrawPart;

        if (step.ParentModel.IsRenderedAsSubModel && step.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
        {
            if (this.m_isOpenOrLoadModelIsCompleted)
            {
                if (SubModelEditingManager.Instance.EditingPart != null || _assemblyManager.EditingPart != null)
                {
                    _signalBus.TryFire(new PartRemovedSignal(step, primitive as LDrawPart));
                }
            }

            return;
        }
        if (ldrawPartToDrawableElementDic.TryGetValue(ldrawPart, out var drawableElement))
        {
            Destroy(drawableElement.gameObject);

            // While a submodel is being edited, the object is destroyed but its entry stays in the
            // active map.
            if (SubModelEditingManager.Instance.EditingPart == null)
            {
                ldrawPartToDrawableElementDic.Remove(ldrawPart);
            }
        }

        _signalBus.TryFire(new PartRemovedSignal(step, ldrawPart));
    }

    /// <summary>
    /// The first quit request is cancelled and routed through ExitStudio; SetAllowQuitAndQuit later
    /// sets isAllowQuit and quits again. Only that second pass runs shutdown: analytics reports,
    /// clearing IsCrashed, saving preferences and palettes, terminating the libraries, deleting
    /// auto-save .ldr files and destroying this object.
    /// </summary>
    void OnApplicationQuit()
    {
        _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        if (!isAllowQuit)
        {
            Application.CancelQuit();

            ExitStudio();
        }
        else
        {
            _studioAnalyticsService.ReportActivityTrackingLog();
            var versionFrom = _localRepository.getVersionInfo()?.version.ToString() ?? "null";
            _studioAnalyticsService.ReportLaunch("Quit: " + versionFrom);

            //check for crash next run...
            _preferences.BLStudioConfig.IsCrashed = false;
            _preferences.BLStudioConfig = _preferences.BLStudioConfig;
            _preferences.SaveAll();

            _paletteDatabase.writeFolderToLocal();

            if (CollaborationManager.current != null) CollaborationManager.current.Close();

            ModelLibrary.Instance.terminate();
            _studioAnalyticsService.Terminate();
            RenderManager.Instance.terminate();

            Debug.Log("Quit");

            // Auto-save files are deleted on a normal quit; any left behind are offered for
            // recovery by StartStudio at the next launch. A file that fails to delete is logged
            // and the rest are still tried.
            if (Directory.Exists(_studioPathInfoManager.AutoSaveModelDirectory) == true)
            {
                var filePaths = Directory.GetFiles(_studioPathInfoManager.AutoSaveModelDirectory, "*.ldr");

                foreach (var path in filePaths)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Creates the file map, points the active map at it, marks the bounds empty and records the
    /// main thread. If a file is already loaded, only Current and m_isModeChange are set. Otherwise
    /// preferences are loaded, IsCrashed is set outside the editors and cleared again only by a
    /// normal quit, launch files are queued, and Start is allowed to run the welcome flow.
    /// </summary>
    private void Awake()
    {
        ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, DrawableElement>();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_modelBounds.size = Vector3.zero;
        mainThread = Thread.CurrentThread;

        if (_loadedFileService.LoadedFile != null)
        {
            Current = this;
            m_isModeChange = true;
            return;
        }

        try
        {
            //preference load
            _preferences.LoadAll();

            if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
                _preferences.BLStudioConfig.IsCrashed = true;
            _preferences.BLStudioConfig = _preferences.BLStudioConfig;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        Current = this;

        // Files given on the command line under "files" are queued for openFileCoroutine.
        var arguments = StudioLauncherLib.parseArguments();
        if (arguments.ContainsKey("files"))
        {
            filesToOpen.AddRange(arguments["files"]);
            arguments.Clear();
        }

        isReadyToShowWelcomeScreen = true;
    }

    /// <summary>
    /// Set only by Awake's fresh-start path; Start checks it before running StartStudio.
    /// </summary>
    bool isReadyToShowWelcomeScreen = false;

    /// <summary>
    /// When auto-recovery is enabled and auto-save .ldr files exist, asks whether to load them.
    /// Okay creates an empty model, queues the files for recovery and restarts openFileCoroutine;
    /// dismissing the dialog, or having no files, goes on to the license notice.
    /// </summary>
    private void StartStudio()
    {
        //Reset All UI settings
        UICamera.selectedObject = null;

        if (Directory.Exists(_studioPathInfoManager.AutoSaveModelDirectory) == true && _preferences.BLStudioConfig.IsEnableAutoRecovery)
        {
            var filePaths = Directory.GetFiles(_studioPathInfoManager.AutoSaveModelDirectory, "*.ldr");

            if (filePaths.Length > 0)
            {
                var window = OkayWindow.Instantiate("Studio has recovered model file(s).\nClick \"Okay\" to load them.", "Auto Recovering", false, null, 0);
                window.OnSubmit += (bool isOkay) =>
                {
                    if (!isOkay)
                    {
                        _StartStudioPreparation();
                        return;
                    }
                    
                    _blStudio.newEmptyModel();
                    filesToRecovery.AddRange(filePaths);
                    // Restarted so that a coroutine which has already passed its recovery loop
                    // picks up the new files.
                    StopCoroutine("openFileCoroutine");
                    StartCoroutine("openFileCoroutine");
                };
            }
            else
            {
                _StartStudioPreparation();
            }
        }
        else
        {
            _StartStudioPreparation();
        }
    }

    /// <summary>
    /// Shows the license-update notice until it has been acknowledged once; in both branches the
    /// flag is set and _StartStudio follows. Okay also opens the license text as a file URL, with
    /// spaces replaced by %20 on macOS.
    /// </summary>
    private void _StartStudioPreparation()
    {
        if(!_preferences.BLStudioConfig.DontShowAcceptNewSoftwareLicense_2_1_8)
        {
            var window = OkayWindow.Instantiate("Our Software License Agreement has been updated. We encourage you to take a few minutes to read and review this update. By continuing to use the software, you are confirming that you have read and accepted the changes.", "Update Notice of Software License Agreement", false, "Review Update");
            window.OnSubmit += (isOkay) =>
            {
                if (isOkay)
                {
                    string filePath = "file://" + _appFolderPath + "/Licenses/software license agreement.txt";
                    if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        filePath = filePath.Replace(" ", "%20");
                    }
                    _urlOpener.OpenURL(filePath);
                }
                _preferences.BLStudioConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
                _StartStudio();
            };
        }
        else
        {
            _preferences.BLStudioConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
            _StartStudio();
        }
    }

    /// <summary>
    /// Shows the home screen only when no files were passed and the preference asks for it;
    /// otherwise it creates an empty model, which openFileCoroutine needs because it waits for
    /// LoadedFile to be non-null before opening queued files.
    /// </summary>
    private void _StartStudio()
    {
        if (filesToOpen.Count == 0 && _homeScreenPreferences.ShowOnStart.Value)
        {
            _homeScreenFactory.Create();
        }
        else
        {
            _blStudio.newEmptyModel();
        }
    }

    /// <summary>
    /// Setting IsGoingToLaunchPather makes the exit routine skip the invitation dialog; the quit
    /// request itself goes through OnApplicationQuit and ExitStudio.
    /// </summary>
    private void ExitWithoutNPS()
    {
        IsGoingToLaunchPather = true;
        Application.Quit();
    }

    private void launchPatcherAndExit()
    {
        // Launches the patcher first; the quit then goes through the same exit routine, without
        // the invitation dialog.
        StudioLauncherLib.LaunchPatcher();
        IsGoingToLaunchPather = true;
        Application.Quit();
    }

    /// <summary>
    /// False until the exit routine finishes; while it is false, OnApplicationQuit cancels every
    /// quit request.
    /// </summary>
    private bool isAllowQuit = false;
    private bool IsGoingToLaunchPather = false;
    private bool messageCoroutineStarted = false;

    /// <summary>
    /// Waits in half-second steps until the launch queue is empty, then moves the message file
    /// names into it and restarts openFileCoroutine.
    /// </summary>
    private IEnumerator openFileFromMessageCoroutine()
    {
        messageCoroutineStarted = true;
        while (filesToOpen.Count > 0)
        {
            yield return new WaitForSeconds(0.5f);
        }

        foreach (var file in filesFromMessage)
        {
            filesToOpen.Add(file);
        }

        filesFromMessage.Clear();
        StopCoroutine("openFileCoroutine");
        StartCoroutine("openFileCoroutine");
        messageCoroutineStarted = false;
    }

    /// <summary>
    /// Opens recovery files first, then the launch and message files, one at a time. Before each
    /// file it waits until a file is loaded and until the local handler has seen
    /// FileFullyLoadedSignal for the previous open; each file stays queued until a frame after
    /// openModelByPath is called.
    /// </summary>
    IEnumerator openFileCoroutine()
    {
        bool isReadyToOpenNextModel = true;

        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnFinishedOpeningFile);
        _signalBus.Subscribe<FileFullyLoadedSignal>(OnFinishedOpeningFile);

        void OnFinishedOpeningFile()
        {
            isReadyToOpenNextModel = true;
        }

        while (filesToRecovery.Count > 0)
        {
            while (_loadedFileService.LoadedFile == null || !isReadyToOpenNextModel)
            {
                yield return null;
            }

            isReadyToOpenNextModel = false;
            yield return null;

            var fileName = filesToRecovery[0];

            _blStudioWrapper.openModelByPath(fileName, true);
            yield return null; // Execute (openModelByPath(file)), wait 1 frame. 
            filesToRecovery.RemoveAt(0);
        }

        // In editor builds, launch files queued up to this point are discarded; recovery files
        // have already been handled above.
        if (Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.LinuxEditor)
        {
            filesToOpen.Clear();
        }

        // Set true so the first launch file does not wait for the last recovery file's load
        // signal; the LoadedFile check still applies.
        isReadyToOpenNextModel = true;

        while (filesToOpen.Count > 0)
        {
            while (_loadedFileService.LoadedFile == null || !isReadyToOpenNextModel)
            {
                yield return null;
            }

            isReadyToOpenNextModel = false;
            yield return null;

            var openFileName = filesToOpen[0];

            Debug.Log(openFileName);
            _blStudioWrapper.openModelByPath(openFileName, false);
            yield return null; // Execute (openModelByPath(file)), wait 1 frame. 

            filesToOpen.RemoveAt(0);
        }
    }
    /// <summary>
    /// Starts the exit routine unless one is already running.
    /// </summary>
    public void ExitStudio()
    {
        if (!IsOnExitRoutine)
        {
            IsOnExitRoutine = true;
            StartCoroutine(ApplicationExitRoutine());
        }
    }

    void Quit()
    {
        Application.Quit();
    }
    
    /// <summary>
    /// Fires TryingToQuitSignal, clears the overlay panels, then works through the open files from
    /// the last one backwards. Unmodified files are removed from the list; modified ones have their
    /// tab clicked and, a frame later, are closed with false. The loop ends when the list is empty,
    /// when only one unmodified file is left, or when the exit is cancelled. Then the listener is
    /// closed and the app quits, after the invitation dialog when it is enabled and the patcher
    /// path was not taken.
    /// </summary>
    IEnumerator ApplicationExitRoutine()
    {
        _signalBus.Fire(new TryingToQuitSignal());
        
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
            NGUITools.DestroyChildren(panelForOverlay.transform); //panel for overlay.

        panelForOverlay = GameObject.Find("PanelForOverlayDepth1");
        if (panelForOverlay != null)
            NGUITools.DestroyChildren(panelForOverlay.transform); //panel for overlay.

        // With no tab bar there are no tabs to close, so the routine quits at once.
        if (Tabbar.Current == null)
        {
            IsOnExitRoutine = false;
            SetAllowQuitAndQuit();
            yield break;
        }

        var openedTabMap = Tabbar.Current.OpenedTabMap;
        var opendLDrawFileList = _tabbarManager.OpenedLDrawFileList;

        LDrawFile prevFile = null;
        while (opendLDrawFileList.Count != 0 && IsOnExitRoutine)
        {
            var targetFile = opendLDrawFileList[opendLDrawFileList.Count - 1];
            if (opendLDrawFileList.Count == 1 && targetFile.IsModified == false)
                break;
            // While the same file is still last, the routine only waits a frame and does not click
            // or close it again.
            if (prevFile != null && targetFile == prevFile)
            {
                yield return null;
            }
            else
            {
                if (targetFile.IsModified == false)
                {
                    opendLDrawFileList.Remove(targetFile);
                }
                else
                {
                    openedTabMap[targetFile].OnClick(); // Callback of the close button click event takes 1 frame (YesNoWindow instantiate)
                    yield return null;
                    openedTabMap[targetFile].close(false); //false = don't ask save
                }

                prevFile = targetFile;

                yield return null;
            }
        }

        // canceled exit studio while asking close tab.
        if (!IsOnExitRoutine)
            yield break;

        if (socketForFileOpen != null)
        {
            socketForFileOpen.Close();
            socketForFileOpen = null;
        }

        yield return null;
        if (_preferences.NPSConfig.IsShowInvitationDialog && !IsGoingToLaunchPather)
        {
            _npsService.ShowInvitation(SetAllowQuitAndQuit);
        }
        else
        {
            SetAllowQuitAndQuit();
        }
    }

    /// <summary>
    /// isAllowQuit must be set before quitting, or OnApplicationQuit would cancel the request
    /// again.
    /// </summary>
    private void SetAllowQuitAndQuit()
    {
        isAllowQuit = true;
        Quit();
    }

    /// <summary>
    /// Reapplies the focused frame-rate target without checking for custom-part changes.
    /// </summary>
    private void HandleMaxFrameRateChanged(bool prevValue, bool newValue)
    {
        OnApplicationFocus_static(true, false);
    }

    public void OnApplicationFocus(bool isFocused)
    {
        OnApplicationFocus_static(isFocused);
    }

    /// <summary>
    /// Losing focus makes the UI ignore events and lets the preferences set the frame rate for the
    /// unfocused state. Regaining focus also reloads custom parts, their palette and both custom
    /// physics databases when the path library reports changes. The &amp; operator works on two
    /// plain bools here, so it gives the same result as &amp;&amp;.
    /// </summary>
    public static void OnApplicationFocus_static(bool isFocused, bool updateCustomParts = true)
    {
        UICamera.ignoreAllEvents = !isFocused;
        Preferences.Instance.ConfigureTargetFrameRate(isFocused);

        if (updateCustomParts & isFocused)
        {
            if (LDrawPathLibrary.Instance.IsCustomPartsUpdated())
            {
                LDrawPathLibrary.Instance.LoadCustomParts();
                PaletteDataBase.Instance.LoadCustomPartsPalette();
                s_ConnectivityDatabaseService.LoadCustomPhysics();
                s_ColliderDatabaseService.LoadCustomPhysics();
            }
        }
    }

    /// <summary>
    /// Zenject injection method: sets Current, stores the dependencies and keeps only the Path
    /// strings of the two path objects. The connectivity and collider services go into static
    /// fields for OnApplicationFocus_static.
    /// </summary>
    [Inject]
    public void Init(BrickPalette_Factory brickPaletteFactory, Bucket_Factory bucketFactory, BLStudio blStudio, BLStudioWrapper blStudioWrapper,
        PaletteDataBase paletteDatabase, IHomeScreenController.Factory homeScreenFactory, IBrickMetaInfoService brickMetaInfoManager, Preferences preferences,
        IRecentWidgetPreferences recentWidgetPreferences, IHomeScreenPreferences homeScreenPreferences, AssemblyManager assemblyManager,
        IColliderDatabaseService colliderDatabaseService, IConnectivityDatabaseService connectivityDatabaseService, IStudioAnalyticsService studioAnalyticsService,
        TabbarManager tabbarManager, LocalRepository localRepository, IColorLibrary colorLibrary, StudioPathInfoManager studioPathInfoManager, AppPath appDirectoryPath,
        AppDataPath cachedApplicationDataDirectory, IBffAccessTokenService bffAccessTokenService, IReferenceImageService referenceImageService, IMyCollectionPartsPaletteService myCollectionPartsPaletteService,
        RecentWidget_Factory recentWidgetFactory, ILoadedFileService loadedFileService, ILEGOSetImportService setImportService, ILEGOSetInfoService setInfoService, SignalBus signalBus,
        IURLOpener urlOpener, IExternalLinksService externalLinksService, INPSService npsService)
    {
        Current = this;

        _brickPaletteFactory = brickPaletteFactory;
        _bucketFactory = bucketFactory;
        _blStudio = blStudio;
        _blStudioWrapper = blStudioWrapper;
        _paletteDatabase = paletteDatabase;
        _homeScreenFactory = homeScreenFactory;
        _brickMetaInfoManager = brickMetaInfoManager;
        _preferences = preferences;
        _recentWidgetPreferences = recentWidgetPreferences;
        _homeScreenPreferences = homeScreenPreferences;
        _assemblyManager = assemblyManager;
        s_ConnectivityDatabaseService = connectivityDatabaseService;
        s_ColliderDatabaseService = colliderDatabaseService;
        _studioAnalyticsService = studioAnalyticsService;
        _tabbarManager = tabbarManager;
        _localRepository = localRepository;
        _colorLibrary = colorLibrary;
        _studioPathInfoManager = studioPathInfoManager;
        _appFolderPath = appDirectoryPath.Path;
        _cachedApplicationDataDirectory = cachedApplicationDataDirectory.Path;
        _bffAccessTokenService = bffAccessTokenService;
        _myCollectionPartsPaletteService = myCollectionPartsPaletteService;
        _recentWidgetFactory = recentWidgetFactory;
        _loadedFileService = loadedFileService;
        _setImportService = setImportService;
        _setInfoService = setInfoService;
        _signalBus = signalBus;
        _urlOpener = urlOpener;
        _externalLinksService = externalLinksService;
        _npsService = npsService;
    }
}
