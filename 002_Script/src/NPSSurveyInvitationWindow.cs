using System;
using UnityEngine;

/// <summary>
/// Invites the user to the satisfaction survey as the program quits: Okay (true) opens it, No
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
        var window = new GameObject("NPSSurveyInvitationWindow").AddComponent<NPSSurveyInvitationWindow>();
        var overlay = GameObject.Find(overlayIndex != 0 ? "PanelForOverlayDepth1" : "PanelForOverlay");
        if (overlay != null)
        {
            window.transform.SetParent(overlay.transform);
        }
        return window;
    }

    public void Submit(bool isOkay)
    {
        onSubmit?.Invoke(isOkay);
        Destroy(gameObject);
    }

    public void Cancel()
    {
        onCancel?.Invoke();
        Destroy(gameObject);
    }
}
