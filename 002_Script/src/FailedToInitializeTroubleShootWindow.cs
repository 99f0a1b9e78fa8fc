using System;
using UnityEngine;

/// <summary>
/// Offered when the start fails: more information, troubleshoot (true) or quit (false), or close.
/// </summary>
public class FailedToInitializeTroubleShootWindow : MonoBehaviour
{
    public Action onMoreInfo;
    public Action<bool> onSubmit;
    public Action onCancel;

    public static FailedToInitializeTroubleShootWindow Instantiate()
    {
        return new GameObject("FailedToInitializeTroubleShootWindow").AddComponent<FailedToInitializeTroubleShootWindow>();
    }

    public void MoreInfo()
    {
        onMoreInfo?.Invoke();
    }

    public void Submit(bool isYes)
    {
        onSubmit?.Invoke(isYes);
        Destroy(gameObject);
    }

    public void Cancel()
    {
        onCancel?.Invoke();
        Destroy(gameObject);
    }
}
