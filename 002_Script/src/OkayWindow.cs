/*
 * Builds the message window from a prefab under Resources and fills in its message. Title and
 * button text are set only when given, so an empty title or a null okayText keeps the prefab's own
 * text. Start wires Okay to Close(true) and the title's close button to Close(false), adds the
 * PopUpMessage tag filter and asks PanelForOverlay for the shadow. OnDestroy removes the filter
 * and gives one shadow request back.
 */
using System;
using UnityEngine;

/// <summary>
/// A message with an Okay button: OnSubmit gets true for Okay and false for close, then the window closes.
/// </summary>
public class OkayWindow : MonoBehaviour
{
    public event Action<bool> OnSubmit;

    /// <summary>
    /// showClose false hides the title bar's close button; a nonzero overlayIndex opens on the depth-1 overlay.
    /// </summary>
    public static OkayWindow Instantiate(string msg, string title = "", bool showClose = true, string okayText = null, int overlayIndex = 0)
    {
        var newGameObject = (GameObject)Instantiate(Resources.Load("UI Elements/OkayWindow"));
        var window = newGameObject.GetComponent<OkayWindow>();
        window.Find("Msg").GetComponent<UILabel>().text = msg;
        if (!string.IsNullOrEmpty(title))
        {
            window.Find("Title").Find("Label").GetComponent<UILabel>().text = title;
        }

        if (!string.IsNullOrEmpty(okayText))
        {
            window.Find("Okay").Find("Label").GetComponent<UILabel>().text = okayText;
        }

        // The close button is still wired in Start, but while inactive it cannot be clicked, so
        // only Okay closes a window opened with showClose false.
        window.Find("Title").Find("Close").gameObject.SetActive(showClose);
        var overlay = GameObject.Find(overlayIndex != 0 ? "PanelForOverlayDepth1" : "PanelForOverlay");
        if (overlay != null)
        {
            newGameObject.transform.SetParent(overlay.transform);
        }

        // Resetting scale and position after parenting places the window at the overlay's origin
        // at unit scale.
        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;
        return window;
    }

    private Transform Find(string name) => transform.Find("Panel").Find(name);

    private void Close(bool isOkay)
    {
        OnSubmit?.Invoke(isOkay);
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
        EventDelegate.Add(Find("Okay").GetComponent<UIButton>().onClick, () => Close(true));
        Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) => Close(false);
        PanelForOverlay.ShowShadow();
    }
}
