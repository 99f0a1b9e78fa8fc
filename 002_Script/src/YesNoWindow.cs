using System;
using UnityEngine;

/// <summary>
/// A question with Yes and No buttons: onSubmit and OnSubmit get true for Yes and false for No, and closing from
/// the title bar raises OnCancel; then the window closes.
/// </summary>
public class YesNoWindow : MonoBehaviour
{
    public Action<bool> onSubmit;
    public event Action<bool> OnSubmit;

    /// <summary>
    /// Raised, in place of OnSubmit, when the window is closed from its title bar.
    /// </summary>
    public event Action OnCancel;

    /// <summary>
    /// Empty texts keep the prefab's own; showClose false hides the close button; a nonzero overlayIndex opens on
    /// the depth-1 overlay; depth raises the window's panel.
    /// </summary>
    public static YesNoWindow Instantiate(string msg = "", string title = "", string yesText = "", string noText = "", bool showClose = true, int overlayIndex = 0, int depth = 0)
    {
        var newGameObject = (GameObject)Instantiate(Resources.Load("UI Elements/YesNoWindow"));
        var window = newGameObject.GetComponent<YesNoWindow>();
        if (!string.IsNullOrEmpty(msg))
        {
            window.Text = msg;
        }

        if (!string.IsNullOrEmpty(title))
        {
            window.Title = title;
        }

        if (!string.IsNullOrEmpty(yesText))
        {
            window.YesText = yesText;
        }

        if (!string.IsNullOrEmpty(noText))
        {
            window.NoText = noText;
        }

        window.Find("Title").Find("Close").gameObject.SetActive(showClose);
        var overlay = GameObject.Find(overlayIndex != 0 ? "PanelForOverlayDepth1" : "PanelForOverlay");
        if (overlay != null)
        {
            newGameObject.transform.SetParent(overlay.transform);
        }

        var panel = newGameObject.GetComponent<UIPanel>();
        if (panel != null && depth != 0)
        {
            panel.depth = depth;
        }

        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;
        return window;
    }

    public string Title { set { Find("Title").Find("Label").GetComponent<UILabel>().text = value; } }
    public string Text { set { Find("Msg").GetComponent<UILabel>().text = value; } }
    public string YesText { set { Find("Yes").Find("Label").GetComponent<UILabel>().text = value; } }
    public string NoText { set { Find("No").Find("Label").GetComponent<UILabel>().text = value; } }

    private Transform Find(string name) => transform.Find("Panel").Find(name);

    private void Close(bool isYes)
    {
        onSubmit?.Invoke(isYes);
        OnSubmit?.Invoke(isYes);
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
        EventDelegate.Add(Find("Yes").GetComponent<UIButton>().onClick, () => Close(true));
        EventDelegate.Add(Find("No").GetComponent<UIButton>().onClick, () => Close(false));
        Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) =>
        {
            OnCancel?.Invoke();
            Destroy(gameObject);
        };
        PanelForOverlay.ShowShadow();
    }
}
