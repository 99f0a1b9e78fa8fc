using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.WantedLists;
using Script.UI_Script.Toolkit.Handlers;
using Script.UI_Script.Viewport;
using Studio.Application.Services;
using UnityEngine;
using Zenject;

/// <summary>
/// The menu commands of the build-mode scene, which the menu bar and the keyboard shortcuts call;
/// Current is set while that scene is open. Commands whose windows or tools are in no file yet do
/// nothing.
/// </summary>
public class MenuHandler : MonoBehaviour
{
    public static MenuHandler Current { get; private set; }

    private IRecentWidgetPreferences _recentWidgetPreferences;
    private IBasePlatePreferences _basePlatePreferences;
    private IPriviNexLoginDialogService _loginDialogService;
    private IBffAccessTokenService _tokenService;
    private UploadToMyModelsDialog_Factory _uploadToMyModelsDialogFactory;
    private IExternalLinksService _externalLinksService;
    private IURLOpener _urlOpener;
    private Script.Services.ColladaExport.IColladaExportService _colladaExportService;
    private Script.UI_Script.Toolkit.Controllers.HomeScreen.IHomeScreenController.Factory _homeScreenFactory;
    private IPartOutService _partOutService;
    private IWantedListConverter _wantedListConverter;
    private IWantedListUploadService _wantedListUploadService;
    [Inject] private DiContainer _container;

    [Inject]
    public void Init(IRecentWidgetPreferences recentWidgetPreferences, IBasePlatePreferences basePlatePreferences,
        IPriviNexLoginDialogService loginDialogService, IBffAccessTokenService tokenService,
        UploadToMyModelsDialog_Factory uploadToMyModelsDialogFactory, IExternalLinksService externalLinksService,
        IURLOpener urlOpener, Script.Services.ColladaExport.IColladaExportService colladaExportService,
        Script.UI_Script.Toolkit.Controllers.HomeScreen.IHomeScreenController.Factory homeScreenFactory,
        IPartOutService partOutService, IWantedListConverter wantedListConverter,
        IWantedListUploadService wantedListUploadService)
    {
        _recentWidgetPreferences = recentWidgetPreferences;
        _basePlatePreferences = basePlatePreferences;
        _loginDialogService = loginDialogService;
        _tokenService = tokenService;
        _uploadToMyModelsDialogFactory = uploadToMyModelsDialogFactory;
        _externalLinksService = externalLinksService;
        _urlOpener = urlOpener;
        _colladaExportService = colladaExportService;
        _homeScreenFactory = homeScreenFactory;
        _partOutService = partOutService;
        _wantedListConverter = wantedListConverter;
        _wantedListUploadService = wantedListUploadService;
    }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }

    public void HandleUndo()
    {
        UndoRedoManager.Instance.Undo();
    }

    public void HandleRedo()
    {
        UndoRedoManager.Instance.Redo();
    }

    public void HandleNew()
    {
        BLStudio.Instance.newEmptyModel().Forget();
    }

    /// <summary>
    /// Starts a build for the design programme (its invitation window's "Start my build" and close).
    /// </summary>
    public void handleADP()
    {
        BLStudio.Instance.newEmptyModel().Forget();
    }

    public void HandleOpen()
    {
        FileBrowserHelper.Current.OpenModel(null);
    }

    /// <summary>
    /// Runs the command a menu item names, then onComplete.
    /// </summary>
    public void handleMenuSelection(string menuItemName, System.Action onComplete = null, bool isFromMenu = false)
    {
        switch (menuItemName)
        {
            case "Open File":
            case "Open IO File":
                HandleOpen();
                break;
        }
        onComplete?.Invoke();
    }

    public void HandleSaveModel()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        if (file == null)
        {
            return;
        }
        // Saved in place only as an existing .io file, as a tab closes; otherwise the user picks a path.
        if (string.IsNullOrEmpty(file.FilePath) || !file.FilePath.ToLower().EndsWith(".io") || !System.IO.File.Exists(file.FilePath))
        {
            HandleSaveAsModel();
            return;
        }
        BLStudioWrapper.Instance.saveModelToLocalFileSystem();
    }

    public void HandleSaveAsModel()
    {
        if (BLStudio.Instance.LoadedFile == null)
        {
            return;
        }
        FileBrowserHelper.Current.SaveModel(path => BLStudioWrapper.Instance.saveModelToLocalFileSystem(path));
    }

    public void HandleExit()
    {
        Application.Quit();
    }

    public void HandleDelete()
    {
        List<LDrawPart> parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (parts.Count == 0)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        BLStudioWrapper.Instance.removeBricks(parts, true, true, false);
    }

    public void InvertSelection()
    {
        if (BLStudio.Instance.LoadedFile == null)
        {
            return;
        }
        List<LDrawPart> unselected = BLStudio.Instance.getAllBricks().Except(SelectionManager.Instance.SelectingList).ToList();
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(unselected);
    }

    public void HandleCreateIntoSubmodel()
    {
        List<LDrawPart> parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (parts.Count == 0)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        LDrawPart subModelPart = BLStudioWrapper.Instance.createSubmodel(parts);
        if (subModelPart != null)
        {
            SelectionManager.Instance.addToSelection(new[] { subModelPart });
        }
    }

    /// <summary>
    /// Puts the parts of the given sub-model part, or of each selected one, in its place.
    /// </summary>
    public void HandleReleaseSubmodel(LDrawPart subModelPart, bool releaseAll)
    {
        List<LDrawPart> parts = subModelPart != null
            ? new List<LDrawPart> { subModelPart }
            : SelectionManager.Instance.SelectingList.Where(p => p.Model != null).ToList();
        if (parts.Count == 0)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        BLStudioWrapper.Instance.partsOutSubmodels(parts, true, false, true);
    }

    public void HandleCut()
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }
        HandleCopy();
        HandleDelete();
    }

    public void HandleCopy()
    {
        if (SelectionManager.Instance.SelectingCount > 0)
        {
            CopyNPasteManager.Instance.copy(SelectionManager.Instance.SortedSelectingList);
        }
    }

    /// <summary>
    /// Adds the copied parts to the open model and selects them.
    /// </summary>
    public void HandlePaste()
    {
        List<LDrawPart> pasted = CopyNPasteManager.Instance.paste();
        if (pasted.Count == 0)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(pasted);
    }

    public void HandleImportModel()
    {
    }

    /// <summary>
    /// Opens the home screen on its LEGO sets tab, where a set is imported.
    /// </summary>
    public void HandleImportLEGOSet()
    {
        _homeScreenFactory?.Create().GoToLEGOSetsTab();
    }

    public void HandleImport3DModel()
    {
    }

    public void HandleImportMosaic()
    {
    }

    public void HandleExportAsMosaic()
    {
    }

    /// <summary>
    /// Writes the loaded model's LDraw text to a file the user names; the model keeps its own path.
    /// </summary>
    public void HandleExportAsLDraw()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        string path = AskExportPath(file, "ldr");
        if (path != null)
        {
            System.IO.File.WriteAllText(path, file.Write());
        }
    }

    public void HandleExportAsLxf()
    {
    }

    public void HandleExportAsCollada()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        string path = _colladaExportService != null ? AskExportPath(file, "dae") : null;
        if (path != null)
        {
            _colladaExportService.ExportColladaAsync(path, file, null).Forget();
        }
    }

    /// <summary>
    /// The file the user names for an export of the loaded model, or null without a model or on cancel.
    /// </summary>
    private static string AskExportPath(LDrawFile file, string extension)
    {
        if (file == null)
        {
            return null;
        }
        string name = string.IsNullOrEmpty(file.FilePath) ? "Untitled Model" : System.IO.Path.GetFileNameWithoutExtension(file.FilePath);
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Export", "", name, extension);
        return string.IsNullOrEmpty(path) ? null : path;
    }

    public void HandleExportToSketchFab()
    {
    }

    public void HandleExportAsPovRay()
    {
    }

    public void HandleExportAsCSV()
    {
    }

    public void HandleExportAsWantedListXML()
    {
    }

    /// <summary>
    /// Appends an empty step to the open model; parts added next go into it.
    /// </summary>
    public void HandleAddStep()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        if (file == null)
        {
            return;
        }
        LDrawModel model = file.ActiveModel;
        BLStudioWrapper.Instance.insertStep(file, model, model.Steps.Count, new LDrawStep(), true, true);
    }

    /// <summary>
    /// With one part selected: bends it if flexible, edits it if an assembly, or edits the sub-model in place.
    /// </summary>
    public void HandleEditSubmodelOrAssemblyOrFlexiblePart()
    {
        if (SelectionManager.Instance.SelectingCount != 1)
        {
            return;
        }
        LDrawPart part = SelectionManager.Instance.SelectingList[0];
        if (part.Model == null)
        {
            return;
        }
        if (part.Model.IsFlexibleBrick)
        {
            BLStudioWrapper.Instance.ActivateFlexibleBrick(part);
        }
        else if (part.Model.IsAssembly)
        {
            BLStudioWrapper.Instance.EditAssemblyBrick(part);
        }
        else if (part.Model.IsSubModel)
        {
            SubModelEditingManager manager = SubModelEditingManager.Instance;
            SelectionManager.Instance.clearSelection();
            manager.onEditingSubModelChanged?.Invoke();
            manager.EditingPartHistoryList.Add(part);
            manager.onPostEditingSubModelChanged?.Invoke();
        }
    }

    /// <summary>
    /// Shows the selected part's sub-model as the active model; return to upper model comes back.
    /// </summary>
    public void HandleViewSubmodel()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        if (file == null || SelectionManager.Instance.SelectingCount != 1)
        {
            return;
        }
        LDrawModel model = SelectionManager.Instance.SelectingList[0].Model;
        if (model == null || !model.IsSubModel)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        SubModelViewHistoryManager.Instance.ViewSubModel(file.ActiveModel);
        file.ActiveModel = model;
    }

    public void HandleReturnToMainModel()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        if (file == null || file.ActiveModel == file.MainModel)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        file.ActiveModel = file.MainModel;
    }

    /// <summary>
    /// Leaves the assembly or sub-model edited in place, or else goes back to the model viewed before.
    /// </summary>
    public void HandleReturnToUpperModel()
    {
        if (BLStudio.Instance.LoadedFile == null)
        {
            return;
        }
        SubModelEditingManager manager = SubModelEditingManager.Instance;
        if (AssemblyManager.Instance.EditingPart != null)
        {
            SelectionManager.Instance.clearSelection();
            AssemblyManager.Instance.EditingPart = null;
            manager.onEditingSubModelChanged?.Invoke();
        }
        else if (manager.IsEditingPart)
        {
            SelectionManager.Instance.clearSelection();
            manager.onEditingSubModelChanged?.Invoke();
            manager.EditingPartHistoryList.RemoveAt(manager.EditingPartHistoryList.Count - 1);
            manager.onPostEditingSubModelChanged?.Invoke();
        }
        else if (SubModelViewHistoryManager.Instance.HasHistory)
        {
            SelectionManager.Instance.clearSelection();
            SubModelViewHistoryManager.Instance.BackToParent();
        }
    }

    /// <summary>
    /// Hides the selected parts (they leave the selection), or shows them if all are hidden.
    /// </summary>
    public void HandleHideOrShow()
    {
        List<LDrawPart> parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (parts.Count == 0)
        {
            return;
        }
        bool hide = parts.Any(p => !p.IsHided);
        if (hide)
        {
            SelectionManager.Instance.clearSelection();
        }
        SetHided(parts, hide);
    }

    public void HandleShowAll()
    {
        if (BLStudio.Instance.LoadedFile == null)
        {
            return;
        }
        SetHided(BLStudio.Instance.getAllBricks().Where(p => p.IsHided).ToList(), false);
    }

    public void HandleShowOnlySelectedBricks()
    {
        if (BLStudio.Instance.LoadedFile == null || SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }
        List<LDrawPart> selected = SelectionManager.Instance.SelectingList;
        List<LDrawPart> all = BLStudio.Instance.getAllBricks();
        SetHided(all.Where(p => !selected.Contains(p) && !p.IsHided).ToList(), true);
        SetHided(selected.Where(p => p.IsHided).ToList(), false);
    }

    /// <summary>
    /// Sets the parts' hidden state as one undo action.
    /// </summary>
    private static void SetHided(List<LDrawPart> parts, bool isHided)
    {
        if (parts.Count == 0)
        {
            return;
        }
        ChangePartsHiddenAction action = new ChangePartsHiddenAction(parts, isHided);
        action.redo();
        UndoRedoManager.Instance.addAction(action);
    }

    public void HandleModelInfo()
    {
    }

    public void HandleZoomIn()
    {
    }

    public void HandleZoomOut()
    {
    }

    /// <summary>
    /// Fits the open model, or with isSelectionOnly the selected parts, in the current view.
    /// </summary>
    public void HandleZoomToFit(OrbitControl orbitControl = null, bool isSelectionOnly = false)
    {
        var viewport = ViewportsManager.Instance.CurrentViewport;
        if (viewport == null)
        {
            return;
        }
        if (isSelectionOnly && SelectionManager.Instance.SelectingCount > 0)
        {
            StudioViewport.zoomToFit(viewport.ViewportCamera_go.GetComponent<Camera>(), SelectionManager.Instance.getBoundsOfSelectingBricks());
        }
        else
        {
            viewport.zoomToFit(false);
        }
    }

    public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 origin)
    {
        orbitControl.setOrigin(origin);
    }

    public void HandleEnterFullScreen()
    {
        Screen.fullScreen = true;
    }

    public void HandleExitFullScreen()
    {
        Screen.fullScreen = false;
    }

    /// <summary>
    /// Flips the recent-parts window: isHidden is its state now.
    /// </summary>
    public void HandleSetRecentWidget(bool isHidden)
    {
        if (_recentWidgetPreferences != null)
        {
            _recentWidgetPreferences.IsHidden.Value = !isHidden;
        }
    }

    /// <summary>
    /// Flips the side panel: isMinimized is its state now.
    /// </summary>
    public void HandleShowHideSidePanelPanels(bool isMinimized)
    {
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = !isMinimized;
    }

    public void HandleHideAllPanels()
    {
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = true;
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = true;
    }

    public void HandleShowAllPanels()
    {
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = false;
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = false;
    }

    public void HandleHideGround()
    {
        SetGroundHidden(true);
    }

    public void HandleShowGround()
    {
        SetGroundHidden(false);
    }

    private void SetGroundHidden(bool isHidden)
    {
        if (_basePlatePreferences != null)
        {
            _basePlatePreferences.IsHidden.Value = isHidden;
        }
        if (GameWorld.Current != null)
        {
            GameWorld.Current.IsHidedGround = isHidden;
        }
    }

    public void HandlePerspective()
    {
    }

    public void HandleSetCameraOrientation(string orientation)
    {
    }

    public void HandleLogIn()
    {
        _loginDialogService?.ShowLogin();
    }

    public void HandleLogOut()
    {
        _tokenService?.Logout().Forget();
    }

    /// <summary>
    /// Opens the dialog that uploads the loaded model to My Models.
    /// </summary>
    public void HandleUploadToMyBaseplate()
    {
        if (_uploadToMyModelsDialogFactory != null && BLStudio.Instance.LoadedFile != null)
        {
            _uploadToMyModelsDialogFactory.Create();
        }
    }

    public void HandleGotoMyBaseplate()
    {
        if (_externalLinksService != null && _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.MOCManagement_MyBaseplate, out var url))
        {
            _urlOpener.OpenURL(url);
        }
    }

    public void HandleBuildTogether()
    {
    }

    /// <summary>
    /// Parts out the open model into a wanted list named after it and uploads that once the user is
    /// signed in; the backend's page that completes the list opens in the browser.
    /// </summary>
    public UniTask HandleAddToWantedList()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        if (file == null)
        {
            return UniTask.CompletedTask;
        }
        _partOutService.FlattenToListAndDictionary(file.MainModel, out _, out var quantities);
        var wantedList = _wantedListConverter.ConvertToWantedList(quantities, file.MainModel.Description);
        return _wantedListUploadService.UploadInteractivelyAsync(wantedList, Script.PriviNex.Analytics.AddToWantedListMode.Model);
    }

    public void HandleRenderImage_Eyesight()
    {
    }

    /// <summary>
    /// Renders a still with the photo-real renderer at the size of the render preferences to filePath (the
    /// renderer takes neither config nor camera); onCompleted is called once the image is written.
    /// </summary>
    public void OnHandleRenderByEyesight(string filePath, KOGRendererConfig config, RenderQueueItem.VoidDelegate onCompleted, KOGCameraInfo cameraInfo)
    {
        RenderPref pref = RenderPref.Instance;
        int width = pref.IsCustomSize ? pref.CustomWidth : pref.ImageWidth;
        int height = pref.IsCustomSize ? pref.CustomHeight : pref.ImageHeight;
        RenderManager.Instance.RenderByEyesight(filePath, width, height, onCompleted).Forget();
    }

    /// <summary>
    /// Queues a POV-Ray render of the open model as the config says.
    /// </summary>
    public void OnHandleRenderByPov(PovConfig config)
    {
        var item = new RenderQueueItem(new Script.GuidedShoot.PovExporter(config));
        item.LDrawFile = BLStudio.Instance.LoadedFile;
        item.LDrawFilePath = item.LDrawFile?.FilePath;
        RenderManager.Instance.AddToQueue(item);
    }

    /// <summary>
    /// Opens the instruction maker on the open model; its menu handler and shortcuts take over from
    /// the build mode's, which close.
    /// </summary>
    public void HandleInstMaker()
    {
        if (BLStudio.Instance?.LoadedFile == null)
        {
            return;
        }
        _container.InstantiatePrefabResource("InstructionMaker");
        Destroy(gameObject);
    }

    public void HandlePreferences()
    {
        if (PreferencesWindow.Current == null)
        {
            PreferencesWindow.Instantiate();
        }
    }

    public void HandleExpandOrCollapseAllBuckets(bool isExpand)
    {
    }

    public void HandleStabilityTest(int direction)
    {
    }
}
