/*
 * Shows a retry prompt and reports the choice once through Submitted. The value is true for the
 * Try again button and false for Cancel or the title-bar Close. Instantiate loads the prefab, sets
 * the optional message and title, places it under the overlay panel and keeps dragging inside the
 * root panel. Each handler raises the event before destroying the window. Start and OnDestroy add
 * and remove the "PopUpMessage" event filter tag and the overlay shadow as a pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.UI_Script.PopUpDialog;

public class TryAgainWindow : MonoBehaviour, ITryAgainDialog
{
    /// <summary>
    /// Subscribers must attach before a button is clicked; with none, the window just closes.
    /// </summary>
    public event Action<bool> Submitted;

    /// <summary>
    /// Empty arguments keep the prefab's text. If no overlay panel exists, the window stays
    /// unparented.
    /// </summary>
    public static TryAgainWindow Instantiate(string msg = "", string title = "")
    {
        var original = Resources.Load("UI Elements/TryAgainWindow");
        var newGameObject = (GameObject)Instantiate(original);
        var tryAgainWindow = newGameObject.GetComponent<TryAgainWindow>();
        if (!string.IsNullOrEmpty(msg))
        {
            tryAgainWindow.Text = msg;
        }

        if (!string.IsNullOrEmpty(title))
        {
            tryAgainWindow.Title = title;
        }

        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            newGameObject.transform.SetParent(gameObjectForOverlay.transform);
        }

        // Set after reparenting so the window keeps unit scale and is centred in its parent.
        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;

        var uiDragObject = newGameObject.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = newGameObject.GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return tryAgainWindow;
    }

    public string Title { set { transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value; } }
    public string Text { set { transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value; } }

    private void OnClickOkay()
    {
        Submitted?.Invoke(true);
        Destroy(gameObject);
    }

    private void OnClickClose()
    {
        Submitted?.Invoke(false);
        Destroy(gameObject);
    }

    private void OnClickCancel()
    {
        Submitted?.Invoke(false);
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
        EventDelegate.Add(transform.Find("Panel").Find("TryAgain").GetComponent<UIButton>().onClick, this.OnClickOkay);
        EventDelegate.Add(transform.Find("Panel").Find("Cancel").GetComponent<UIButton>().onClick, this.OnClickCancel);
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) =>
        {
            OnClickClose();
        };
        PanelForOverlay.ShowShadow();
    }
}
