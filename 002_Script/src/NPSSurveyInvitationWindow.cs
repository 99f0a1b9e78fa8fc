/*
 * Builds the survey invitation from a prefab under Resources, parents it to an overlay panel found
 * by name, and wires its Yes, No and close controls in Start. Start and OnDestroy pair up: Start
 * adds the PopUpMessage tag filter and one shadow request to PanelForOverlay, and OnDestroy
 * removes the filter and one shadow request, keeping the shared shadow count balanced.
 */
using System;
using UnityEngine;

/// <summary>
/// Invites the user to the satisfaction survey as the program quits: Yes (true) opens it, No
/// (false) or close declines.
/// </summary>
public class NPSSurveyInvitationWindow : MonoBehaviour
{
    public Action<bool> onSubmit;
    public Action onCancel;

    /// <summary>
    /// A nonzero overlayIndex opens it on the depth-1 overlay.
    /// </summary>
    public static NPSSurveyInvitationWindow Instantiate(int overlayIndex)
    {
        var newGameObject = (GameObject)Instantiate(Resources.Load("UI Elements/NPSSurveyInvitationWindow"));
        // When no object with that name exists, the window stays at the scene root.
        var overlay = GameObject.Find(overlayIndex != 0 ? "PanelForOverlayDepth1" : "PanelForOverlay");
        if (overlay != null)
        {
            newGameObject.transform.SetParent(overlay.transform);
        }

        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;
        return newGameObject.GetComponent<NPSSurveyInvitationWindow>();
    }

    private Transform Find(string name) => transform.Find("Panel").Find(name);

    public void Submit(bool isOkay)
    {
        onSubmit?.Invoke(isOkay);
        // The callback runs before the window is destroyed, so a handler can still read it.
        Destroy(gameObject);
    }

    public void Cancel()
    {
        onCancel?.Invoke();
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
        EventDelegate.Add(Find("Yes").GetComponent<UIButton>().onClick, () => Submit(true));
        EventDelegate.Add(Find("No").GetComponent<UIButton>().onClick, () => Submit(false));
        Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) => Cancel();
        PanelForOverlay.ShowShadow();
    }
}
