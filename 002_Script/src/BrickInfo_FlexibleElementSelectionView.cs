/*
 * Shows a "Flexing name: description" line for the single selected part during flexible-element
 * editing. Awake finds the BrickInfo child label and subscribes changeInfo to the flexible
 * manager's activate and deactivate events, so the text is rebuilt whenever either event fires.
 */
using UnityEngine;

public class BrickInfo_FlexibleElementSelectionView : MonoBehaviour
{

    private string strBricksInfo = "";

    private UILabel labelBrickInfo;

    private void getComponents()
    {
        // Expects a child named BrickInfo with a UILabel; without it, Awake throws a null
        // reference.
        labelBrickInfo = transform.Find("BrickInfo").GetComponent<UILabel>();
    }

    private void initEventHandler()
    {
        FlexibleBrickManager.Instance.onActivate += changeInfo;
        FlexibleBrickManager.Instance.onDeactivate += changeInfo;
    }

    // Use this for initialization
    void Awake()
    {
        getComponents();
        initEventHandler();
    }
    void Start()
    {

    }

    void Destory()
    {
        FlexibleBrickManager.Instance.onActivate -= changeInfo;
        FlexibleBrickManager.Instance.onDeactivate -= changeInfo;

    }

    public void changeInfo()
    {
        var hlLp = SelectionManager.Instance.HeaderBrick;
        if (labelBrickInfo != null)
        {
            getInfo();
            labelBrickInfo.text = strBricksInfo;
        }
    }

    private void getInfo()
    {
        // With other than exactly one part selected, the previous text is kept and shown again.
        if (SelectionManager.Instance.SelectingList.Count != 1)
            return;



        strBricksInfo = "Flexing " + SelectionManager.Instance.SelectingList[0].Model.ModelName + ": " + SelectionManager.Instance.SelectingList[0].Model.Description;
    }
}
