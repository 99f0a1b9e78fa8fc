using System;
using UnityEngine;

/// <summary>
/// The progress window shown over the program while it loads or imports: a text, a count out of a
/// total and, when it may be aborted, an abort button. One window is open at a time (current); it
/// closes on Complete.
/// </summary>
public class ProgressBox : MonoBehaviour
{
    public static ProgressBox current;

    private string _text = "";
    private string _initiatorKey;

    /// <summary>
    /// Raised when the user presses the abort button.
    /// </summary>
    public event Action onAbort;

    public bool IsAbortable { get; private set; }

    public bool IsShowingProgress { get; private set; }

    public int Depth { get; private set; }

    public bool IsAborted { get; private set; }

    public int CurrentCount { get; set; }

    public int TotalCount { get; set; }

    public string Text
    {
        get => _text;
        set
        {
            if (value != _text)
            {
                Debug.Log("Progress: " + value);
            }

            _text = value;
        }
    }

    /// <summary>
    /// Opens the window, or sets up the one already open.
    /// </summary>
    public static void Instance(bool isAbortable = false, bool isShowingProgress = true, int depth = 13)
    {
        if (current == null)
        {
            current = new GameObject("ProgressBox").AddComponent<ProgressBox>();
        }

        current.IsAbortable = isAbortable;
        current.IsShowingProgress = isShowingProgress;
        current.Depth = depth;
        current.IsAborted = false;
    }

    /// <summary>
    /// Only the initiator named here may close the window with Complete(key).
    /// </summary>
    public void SetInitiatorKey(string key)
    {
        _initiatorKey = key;
    }

    public void setProgressInfo(int currentCount, int totalCount, string text)
    {
        setProgressInfo(currentCount, totalCount);
        Text = text;
    }

    public void setProgressInfo(int currentCount, int totalCount)
    {
        CurrentCount = currentCount;
        TotalCount = totalCount;
    }

    public void setProgressInfo(string text)
    {
        Text = text;
    }

    /// <summary>
    /// The abort button: marks the work aborted and tells the listeners.
    /// </summary>
    public void Abort()
    {
        if (!IsAbortable || IsAborted)
        {
            return;
        }

        IsAborted = true;
        onAbort?.Invoke();
    }

    public void Complete()
    {
        if (current == this)
        {
            current = null;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Closes the window if the caller is the one that set it up.
    /// </summary>
    public void Complete(string key)
    {
        if (_initiatorKey == null || _initiatorKey == key)
        {
            Complete();
        }
    }
}
