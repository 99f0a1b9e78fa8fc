/*
 * Shows count and size for a selection of several submodels. It wires buttons to create a submodel
 * from them, release them into loose parts, link them and make a mirrored copy. changeInfo writes
 * the label text, then enables the link button only when the selected entries do not all share one
 * model. OnClickLinkSubmodel links the selected submodels and then calls changeInfo again, so the
 * label and button state follow the change.
 */
using UnityEngine;

public class BrickInfo_MultipleSubmodelsSelection : MonoBehaviour
{
    private string strBricksInfo = "";
    /// <summary>
    /// Number of distinct parent steps among the selected entries, computed by getInfo.
    /// </summary>
    private string strStepCount = "";

    public UILabel labelBricksInfo;
    public UIButton btnCreateIntoSubmodel;
    public UIButton btnReleaseSubmodels;
    public UIButton btnLinkSubmodels;
    public UIButton btnMirroredCopy;

    private void initEventHandler()
    {
        EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel); // add callback 
        EventDelegate.Add(btnReleaseSubmodels.onClick, OnClickReleaseSubmodel); // add callback 
        EventDelegate.Add(btnLinkSubmodels.onClick, OnClickLinkSubmodel); // add callback 

        EventDelegate.Add(btnMirroredCopy.onClick, () =>
        {
            CopyNPasteManager.Instance.mirroredPaste();
        });
    }


    // Use this for initialization
    private void Awake()
    {
        initEventHandler();
    }
    public void changeInfo()
    {
        if (labelBricksInfo != null)
        {
            getInfo();
            strBricksInfo += " Submodels selected";

            var bound = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
            strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (bound.x - 0.1f) / 10f, (bound.y - 0.1f) / 10f, (bound.z - 0.1f) / 10f);
            labelBricksInfo.text = strBricksInfo;
        }

        // The button's current enabled flag is read so that SetState runs only when the state
        // actually changes.
        var enableLink = btnLinkSubmodels.enabled;
        var sameSubmodels = true;
        // Compares each entry's model to the first by reference; with one entry or none,
        // sameSubmodels stays true and linking is disabled.
        for (int i = 1; i < SelectionManager.Instance.SelectingCount; ++i)
        {
            if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model)
            {
                sameSubmodels = false;
                break;
            }
        }

        if (sameSubmodels)
        {
            if (enableLink)
            {
                btnLinkSubmodels.enabled = false;
                btnLinkSubmodels.SetState(UIButtonColor.State.Disabled, false);
            }
        }
        else
        {
            if (!enableLink)
            {
                btnLinkSubmodels.enabled = true;
                btnLinkSubmodels.SetState(UIButtonColor.State.Normal, false);
            }
        }
        
    }

    private void getInfo()
    {
        // With one entry or none, the previous strings stay and are shown again.
        if (SelectionManager.Instance.SelectingList.Count <= 1)
            return;

        strBricksInfo = SelectionManager.Instance.SelectingList.Count.ToString();
        System.Collections.Generic.List<LDrawStep> stepList = new System.Collections.Generic.List<LDrawStep>();

        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            if (!stepList.Contains(part.ParentStep))
            {
                stepList.Add(part.ParentStep);
            }

        }

        strStepCount = stepList.Count.ToString();
    }

    private void OnClickReleaseSubmodel()
    {
        // Releases the sorted selection; the Shift key state is passed as the third argument.
        BLStudioWrapper.Instance.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, true, KeyboardShortCutManager.IsShift, true);
    }

    private void OnClickLinkSubmodel()
    {
        BLStudioWrapper.Instance.linkSelectingSubModels(true);
        // Refreshes right after linking so the label and link button reflect the linked result.
        changeInfo();
    }

    private void OnClickSubmodel()
    {
        Debug.Log("MAKE a Submodel from selected bricks!!");
        BLStudioWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
    }
}
