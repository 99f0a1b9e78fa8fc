using System;
using UnityEngine;

/// <summary>
/// Asks whether to save: Save gives onSubmit true, Don't Save false, Cancel gives onCancel; then the
/// dialog closes.
/// </summary>
public class SaveNoCancelMessageDialog : MonoBehaviour
{
    public Action<bool> onSubmit;
    public Action<bool> onCancel;

    public string Text { get; set; }

    public static SaveNoCancelMessageDialog Instantiate()
    {
        return new GameObject("SaveNoCancelMessageDialog").AddComponent<SaveNoCancelMessageDialog>();
    }

    public void Submit(bool isSave)
    {
        onSubmit?.Invoke(isSave);
        Destroy(gameObject);
    }

    public void Cancel()
    {
        onCancel?.Invoke(false);
        Destroy(gameObject);
    }
}
