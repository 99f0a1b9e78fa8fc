using System;
using UnityEngine;

/// <summary>
/// Asks to confirm a removal: Delete gives onSubmit true, Cancel false; then the dialog closes.
/// </summary>
public class DeleteCancelMessageDialog : MonoBehaviour
{
    public Action<bool, string> onSubmit;

    public string Text { get; set; }

    public static DeleteCancelMessageDialog Instantiate()
    {
        var go = new GameObject("DeleteCancelMessageDialog");
        go.AddComponent<UIWidget>();
        return go.AddComponent<DeleteCancelMessageDialog>();
    }

    public void Submit(bool isYes)
    {
        onSubmit?.Invoke(isYes, null);
        Destroy(gameObject);
    }
}
