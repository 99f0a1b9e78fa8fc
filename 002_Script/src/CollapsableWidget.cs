using UnityEngine;

/// <summary>
/// A widget whose rows below its header can be folded away; onFinishTween tells the layout above it
/// when its height has changed.
/// </summary>
public class CollapsableWidget : MonoBehaviour
{
    public delegate void BoolDelegate(bool isCollapsed);

    public BoolDelegate onFinishTween;

    public bool isCollapsed;

    private int originalHeight;

    /// <summary>
    /// Takes the widget's present height as the one it gets back when expanded.
    /// </summary>
    public void updateOriginalHeight()
    {
        originalHeight = GetComponent<UIWidget>().height;
    }

    public void expand()
    {
        isCollapsed = false;
        GetComponent<UIWidget>().height = originalHeight;
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
        onFinishTween?.Invoke(false);
    }
}
