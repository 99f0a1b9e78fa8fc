/*
 * Shows a single popup confirming an upload, with the model name quoted in its message and a
 * button that opens the model's page in the browser. The static Current field holds the open
 * dialog, so only one can exist at a time. Start and OnDestroy pair up the event filter tag and
 * the overlay shadow.
 */
using UnityEngine;

public class ADPSubmitSuccessDialog : MonoBehaviour
{
    public UIButton m_Button_Goto;
    public SBButton m_Button_Close;

    public UILabel m_Label_Msg;
    public string m_ModelId;

    private static ADPSubmitSuccessDialog Current;

    public static ADPSubmitSuccessDialog Instantiate(string modelName, string modelId)
    {
        // Unity's overloaded null check treats a destroyed dialog as null, so Current blocks only
        // while a dialog still exists; a second call during that time returns null.
        if (Current != null)
        {
            return null;
        }

        GameObject goGO = (GameObject)GameObject.Instantiate(Resources.Load("ADP/ADPSubmitSuccessDialog"));
        goGO.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        goGO.transform.localScale = Vector3.one;
        goGO.transform.localPosition = Vector3.zero;
        var dragCom = goGO.transform.GetComponent<UIDragObject>();
        dragCom.restrictWithinPanel = true;
        dragCom.contentRect = goGO.GetComponent<UIWidget>();
        dragCom.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        Current = goGO.GetComponent<ADPSubmitSuccessDialog>();
        Current.m_Label_Msg.text = "\"" + modelName + "\" was successfully uploaded to My Studio. Publish your design to complete your submission.";
        Current.m_ModelId = modelId;

        return Current;
    }

    void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(m_Button_Close.onClick, HandleCancel);
        EventDelegate.Add(m_Button_Goto.onClick, HandleOkay);

        PanelForOverlay.ShowShadow();
    }


    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void HandleOkay()
    {
        // The id returned by the upload becomes the idModel query value.
        Application.OpenURL("https://studio.example/v2/build/upload.page?type=crowd&idModel=" + m_ModelId);
        Destroy(gameObject);
    }

    void HandleCancel()
    {
        Destroy(gameObject);
    }
}
