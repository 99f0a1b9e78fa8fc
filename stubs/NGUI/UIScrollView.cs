// Stand-in for NGUI's UIScrollView: the scroll settings and calls the screens make; content is not moved.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public UIProgressBar verticalScrollBar;
    public float scrollWheelFactor = 0.25f;
    public OnDragNotification onMomentumMove;

    public UIPanel panel => GetComponent<UIPanel>();

    public void ResetPosition()
    {
        if (verticalScrollBar != null)
        {
            verticalScrollBar.value = 0f;
        }
    }

    public void InvalidateBounds()
    {
    }

    public void UpdatePosition()
    {
    }

    public void UpdateScrollbars()
    {
        UpdateScrollbars(true);
    }

    public void UpdateScrollbars(bool recalculateBounds)
    {
    }
}
