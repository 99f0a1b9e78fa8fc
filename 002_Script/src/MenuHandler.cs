using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Handlers;
using UnityEngine;

/// <summary>
/// The menu commands of the build-mode scene, which the menu bar and the keyboard shortcuts call;
/// Current is set while that scene is open. Commands whose windows or tools are in no file yet do
/// nothing.
/// </summary>
public class MenuHandler : MonoBehaviour
{
    public static MenuHandler Current { get; private set; }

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

    public void HandleOpen()
    {
        FileBrowserHelper.Current.OpenModel(null);
    }

    public void HandleSaveModel()
    {
        LDrawFile file = BLStudio.Instance.LoadedFile;
        if (file == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(file.FilePath))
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
    }

    public void HandleCopy()
    {
    }

    public void HandlePaste()
    {
    }

    public void HandleImportModel()
    {
    }

    public void HandleImportLEGOSet()
    {
    }

    public void HandleImport3DModel()
    {
    }

    public void HandleImportMosaic()
    {
    }

    public void HandleExportAsMosick()
    {
    }

    public void HandleExportAsLDraw()
    {
    }

    public void HandleExportAsLxf()
    {
    }

    public void HandleExportAsCollada()
    {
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

    public void HandleAddStep()
    {
    }

    public void HandleEditSubmodelOrAssemblyOrFlexiblePart()
    {
    }

    public void HandleViewSubmodel()
    {
    }

    public void HandleReturnToMainModel()
    {
    }

    public void HandleReturnToUpperModel()
    {
    }

    public void HandleHideOrShow()
    {
    }

    public void HandleShowAll()
    {
    }

    public void HandleShowOnlySelectedBricks()
    {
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

    public void HandleZoomToFit(OrbitControl orbitControl = null, bool isSelectionOnly = false)
    {
    }

    public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 origin)
    {
    }

    public void HandleEnterFullScreen()
    {
        Screen.fullScreen = true;
    }

    public void HandleExitFullScreen()
    {
        Screen.fullScreen = false;
    }

    public void HandleSetRecentWidget(bool isHidden)
    {
    }

    public void HandleShowHideSidePanelPanels(bool isMinimized)
    {
    }

    public void HandleHideAllPanels()
    {
    }

    public void HandleShowAllPanels()
    {
    }

    public void HandleHideGround()
    {
    }

    public void HandleShowGround()
    {
    }

    public void HandlePerspective()
    {
    }

    public void HandleSetCameraOrientation(string orientation)
    {
    }

    public void HandleLogIn()
    {
    }

    public void HandleLogOut()
    {
    }

    public void HandleUploadToMyBaseplate()
    {
    }

    public void HandleGotoMyBaseplate()
    {
    }

    public void HandleBuildTogether()
    {
    }

    public UniTask HandleAddToWantedList()
    {
        return UniTask.CompletedTask;
    }

    public void HandleRenderImage_Eyesight()
    {
    }

    public void HandleInstMaker()
    {
    }

    public void HandlePreferences()
    {
    }

    public void HandleExpandOrCollapseAllBuckets(bool isExpand)
    {
    }

    public void HandleStabilityTest(int direction)
    {
    }
}
