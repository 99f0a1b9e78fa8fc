/*
 * Dispatches menu item titles to command methods and exposes those commands through the static
 * Current. Awake sets Current, and OnDestroy clears it only while it still points to this
 * instance. The commands act on shared singletons: BLStudio's loaded file, SelectionManager's
 * selection, UndoRedoManager, and the screen state. Commands that need a loaded model return
 * quietly when none is open.
 */
using System.Collections.Generic;
using System.Linq;
using Script.UI_Script.Toolkit.Handlers;
using UnityEngine;

/// <summary>
/// The menu handler of the instruction-maker scene; Current is set while that scene is open.
/// Commands whose page components, clipboard or camera are in no file yet do nothing.
/// </summary>
public class Ins_MenuHandler : MonoBehaviour
{
    public static Ins_MenuHandler Current { get; private set; }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        // A newer handler may already have replaced Current; clearing it then would leave that
        // live handler unreachable.
        if (Current == this)
        {
            Current = null;
        }
    }

    /// <summary>
    /// Runs the command of a menu item title (the macOS menu bar, the home screen, the arrange
    /// shortcuts), then onComplete.
    /// </summary>
    public void handleMenuSelection(string menuItemName, System.Action onComplete = null, bool isFromMenu = false)
    {
        // Titles are matched exactly and case-sensitively. An unknown title does nothing, but
        // onComplete still runs. Three different titles lead to the same open command.
        switch (menuItemName)
        {
            case "Open File":
            case "Open IO File":
            case "Open...":
                HandleOpen();
                break;
            case "Save":
                HandleSaveModel();
                break;
            case "Save As...":
                HandleSaveAsModel();
                break;
            case "Quit":
                HandleExit();
                break;
            case "Undo":
                HandleUndo();
                break;
            case "Redo":
                HandleRedo();
                break;
            case "Cut":
                HandleCut();
                break;
            case "Copy":
                HandleCopy();
                break;
            case "Paste":
                HandlePaste();
                break;
            case "Delete":
                HandleDelete();
                break;
            case "Invert Selection":
                InvertSelection();
                break;
            case "Hide Navigator":
                HandleToggleNavigatorPanel();
                break;
            case "Hide Inspector":
                HandleToggleInspectorPanel();
                break;
            // This one title toggles: the current Screen.fullScreen state decides between entering
            // and leaving full screen.
            case "Enter Full Screen":
                if (Screen.fullScreen)
                {
                    HandleExitFullScreen();
                }
                else
                {
                    HandleEnterFullScreen();
                }
                break;
        }

        onComplete?.Invoke();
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
        // Saved in place only as an existing .io file, as a tab closes; otherwise the user picks a path.
        if (string.IsNullOrEmpty(file.FilePath) || !file.FilePath.ToLower().EndsWith(".io") || !System.IO.File.Exists(file.FilePath))
        {
            // Example: an existing "Car.IO" is saved in place, because ToLower makes the extension
            // test case-insensitive; "car.ldr" or a deleted "car.io" goes through Save As.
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
        // Nothing is written until the callback runs with the path the user chose.
        FileBrowserHelper.Current.SaveModel(path => BLStudioWrapper.Instance.saveModelToLocalFileSystem(path));
    }

    public void HandleExit()
    {
        Application.Quit();
    }

    public void HandleUndo()
    {
        UndoRedoManager.Instance.Undo();
    }

    public void HandleRedo()
    {
        UndoRedoManager.Instance.Redo();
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

    public void HandleDelete()
    {
    }

    /// <summary>
    /// In the step editor the parts of the shown step are chosen from, elsewhere those of the model.
    /// </summary>
    public void InvertSelection()
    {
        if (BLStudio.Instance.LoadedFile == null)
        {
            return;
        }
        // Example: step parts A, B and C with B selected end with A and C selected. Without a
        // current step, all bricks of the model are used.
        IEnumerable<LDrawPart> parts = Ins_StepEditor.Current?.CurrentStep != null
            ? Ins_StepEditor.Current.CurrentStep.SubParts
            : BLStudio.Instance.getAllBricks();
        // ToList runs the lazy Except before clearSelection, so the difference is taken against
        // the old selection; Except also drops duplicates.
        List<LDrawPart> unselected = parts.Except(SelectionManager.Instance.SelectingList).ToList();
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(unselected);
    }

    public void HandleCreateIntoSubmodel()
    {
        // The selection is copied first so the parts survive clearSelection below.
        List<LDrawPart> parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        if (parts.Count == 0)
        {
            return;
        }
        SelectionManager.Instance.clearSelection();
        // The new sub-model part is selected only if creation returned one; otherwise the
        // selection stays empty.
        LDrawPart subModelPart = BLStudioWrapper.Instance.createSubmodel(parts);
        if (subModelPart != null)
        {
            SelectionManager.Instance.addToSelection(new[] { subModelPart });
        }
    }

    /// <summary>
    /// Puts the parts of the given sub-model part, or of each selected one, in its place.
    /// </summary>
    public void HandleReleaseSubmodel(LDrawPart subModelPart, bool releaseAll, bool isShift)
    {
        // With no part given, only selected parts whose Model is set are released.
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

    public void HandleToggleNavigatorPanel()
    {
        // Each toggle does nothing while its panel component has no current instance.
        if (Ins_PageDesign_Navigator.Current != null)
        {
            Ins_PageDesign_Navigator.Current.IsHide = !Ins_PageDesign_Navigator.Current.IsHide;
        }
    }

    public void HandleToggleInspectorPanel()
    {
        if (Ins_PageDesign_Properties.current != null)
        {
            Ins_PageDesign_Properties.current.IsHide = !Ins_PageDesign_Properties.current.IsHide;
        }
    }
}
