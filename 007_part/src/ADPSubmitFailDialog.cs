/*
 * Shows a draggable popup under the overlay panel after an upload fails, letting the user retry or
 * dismiss it. Instantiate loads the prefab, keeps dragging inside the first UI root's panel and
 * stores the creation name. Start wires the buttons, adds the pop-up event filter tag and shows
 * the shadow, and OnDestroy undoes both. Retry runs the upload again: success opens the success
 * dialog, failure opens a fresh copy of this dialog, and the current one is destroyed either way.
 */
using System;
using UnityEngine;

public class ADPSubmitFailDialog : MonoBehaviour
{
    public UIButton m_Button_Cancel;
    public UIButton m_Button_Retry;
    public SBButton m_Button_Close;

    public UILabel m_Label_Msg;
    public string m_CreationName;

    public static ADPSubmitFailDialog Instantiate(string modelName)
    {
        GameObject goGO = (GameObject)GameObject.Instantiate(Resources.Load("ADP/ADPSubmitFailDialog"));
        goGO.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        goGO.transform.localScale = Vector3.one;
        goGO.transform.localPosition = Vector3.zero;
        var dragCom = goGO.transform.GetComponent<UIDragObject>();
        dragCom.restrictWithinPanel = true;
        dragCom.contentRect = goGO.GetComponent<UIWidget>();
        dragCom.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        var com = goGO.GetComponent<ADPSubmitFailDialog>();
        com.m_CreationName = modelName;

        return com;
    }

    void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(m_Button_Close.onClick, HandleCancel);
        EventDelegate.Add(m_Button_Cancel.onClick, HandleCancel);
        EventDelegate.Add(m_Button_Retry.onClick, HandleRetry);

        PanelForOverlay.ShowShadow();
    }


    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void HandleRetry()
    {
        // A name that is blank after trimming, such as "   ", leaves the dialog open and skips the
        // upload.
        if (string.IsNullOrEmpty(m_CreationName.Trim()))
        {
            return;
        }

        string modelId = string.Empty;
        if (PriviNexManager.Instance.uploadToMyModels(out modelId, m_CreationName, null))
        {
            ADPSubmitSuccessDialog.Instantiate(m_CreationName, modelId);
        }
        else
        {
            // This class keeps no current-instance field, so each failed retry simply builds a new
            // fail dialog to replace this one.
            Instantiate(m_CreationName);
        }
        Destroy(gameObject);
    }

    void HandleCancel()
    {
        Destroy(gameObject);
    }

    
}
