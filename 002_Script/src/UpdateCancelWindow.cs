/*
 * Asks whether to update now or later, then calls onSubmit or onCancel before closing. Instantiate
 * builds the window from a prefab, places it under the overlay panel and keeps dragging inside the
 * root panel. Setting Text also resizes the window to fit the message. Start wires "Update now" to
 * OnClickOkay, and both "Not now" and the title-bar Close to OnClickCancel. Start and OnDestroy
 * add and remove the "PopUpMessage" filter tag and the overlay shadow as a pair.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateCancelWindow : MonoBehaviour
{
    public delegate void VoidDelegate();
    public VoidDelegate onSubmit;
    public VoidDelegate onCancel;

    public static UpdateCancelWindow Instantiate(string msg = "", string title = "")
    {
        var original = Resources.Load("UI Elements/UpdateCancelWindow");
        var newGameObject = (GameObject)Instantiate(original);
        var textInputWindow = newGameObject.GetComponent<UpdateCancelWindow>();
        if (!string.IsNullOrEmpty(msg))
        {
            textInputWindow.Text = msg;
        }

        if (!string.IsNullOrEmpty(title))
        {
            textInputWindow.Title = title;
        }

        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            newGameObject.transform.SetParent(gameObjectForOverlay.transform);
        }

        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;

        var uiDragObject = newGameObject.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = newGameObject.GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return textInputWindow;
    }

    public string Title { set { transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value; } }
    /// <summary>
    /// Resizing runs on every set, so later text changes also refit the window.
    /// </summary>
    public string Text
    {
        set
        {
            transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value;
            adjustHeight();
        }
    }

    public string CancelText { set { transform.Find("Panel").Find("Not now").Find("Label").GetComponent<UILabel>().text = value; } }
    public string UpdateNowText { set { transform.Find("Panel").Find("Update now").Find("Label").GetComponent<UILabel>().text = value; } }

    /// <summary>
    /// Estimates the line count at 45 characters per line and grows the label and window by 14
    /// units per line. A 100-character message gives ceil(100/45) = 3 lines, a bottom anchor of -60
    /// - 42 = -102 and a window height of 120 + 42 + 10 = 172. Empty text gives 0 lines and a
    /// height of 130.
    /// </summary>
    void adjustHeight()
    {
        var msgLabel = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();

        msgLabel.maxLineCount = (int)Mathf.Ceil(msgLabel.text.Length / 45f);
        msgLabel.bottomAnchor.absolute = -60 - (msgLabel.maxLineCount * 14);

        this.GetComponent<UIWidget>().height = 120 + (msgLabel.maxLineCount * 14) + 10;
        // Lets the anchored children recompute their positions against the new height.
        SendMessage("UpdateAnchors");
    }

    private void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit();
        }

        Destroy(gameObject);
    }

    private void OnClickCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(transform.Find("Panel").Find("Update now").GetComponent<UIButton>().onClick, this.OnClickOkay);
        EventDelegate.Add(transform.Find("Panel").Find("Not now").GetComponent<UIButton>().onClick, this.OnClickCancel);
        // Close counts as a cancel, so onCancel also runs here.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) =>
        {
            OnClickCancel();
        };
        PanelForOverlay.ShowShadow();
    }
}
