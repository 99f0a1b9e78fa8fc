/*
 * A save prompt. Instantiate loads the prefab, puts it under the overlay panel and returns its
 * component, so the caller can set Text and the callbacks. Start wires the Save, Don't Save,
 * Cancel and title Close buttons, adds the PopUpMessage event filter tag and shows the overlay
 * shadow. OnDestroy removes the tag and hides the shadow, and every button path ends in Destroy.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks whether to save: Save gives onSubmit true, Don't Save false, Cancel or close gives onCancel; then the
/// dialog closes.
/// </summary>
public class SaveNoCancelMessageDialog : MonoBehaviour
{
    public Action<bool> onSubmit;
    public Action<bool> onCancel;

    public string Text { set { Find("Msg").GetComponent<UILabel>().text = value; } }

    public static SaveNoCancelMessageDialog Instantiate()
    {
        var newGameObject = (GameObject)Instantiate(Resources.Load("UI Elements/SaveNoCancelMessageDialog"));
        var overlay = GameObject.Find("PanelForOverlay");
        if (overlay != null)
        {
            newGameObject.transform.SetParent(overlay.transform);
        }

        // SetParent keeps the world transform, so scale and position are reset to place the dialog
        // at unit size at the parent's origin.
        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;
        return newGameObject.GetComponent<SaveNoCancelMessageDialog>();
    }

    private Transform Find(string name) => transform.Find("Panel").Find(name);

    public void Submit(bool isSave)
    {
        onSubmit?.Invoke(isSave);
        Destroy(gameObject);
    }

    public void Cancel()
    {
        // onCancel always receives false, whether Cancel or Close was pressed.
        onCancel?.Invoke(false);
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
        EventDelegate.Add(Find("Save").GetComponent<UIButton>().onClick, () => Submit(true));
        EventDelegate.Add(Find("Don't Save").GetComponent<UIButton>().onClick, () => Submit(false));
        EventDelegate.Add(Find("Cancel").GetComponent<UIButton>().onClick, Cancel);
        Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) => Cancel();
        PanelForOverlay.ShowShadow();
    }
}
