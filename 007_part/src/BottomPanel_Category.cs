/*
 * Keeps the category scroll view in step with a scrollbar found in a sibling overlay panel, and
 * publishes itself in Current so other code can refresh or reset the scroll.
 */
using UnityEngine;


public class BottomPanel_Category : MonoBehaviour
{
    public static BottomPanel_Category Current = null;

    private UIScrollBar verticalScrollBar;
    private UIScrollView scrollView;

	void Start ()
    {
        // The scrollbar is found by path under the parent, so Start needs
        // "OverlayPanelForScrollBar/Scrollbar" present.
        verticalScrollBar = transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
        scrollView = transform.GetComponent<UIScrollView>();

        Current = this;

        resetScrollBarPos();
	}


    public void updateScrollBar()
    {
        // Bounds are recomputed first, so that ForceUpdate sizes the bar to the current content.
        scrollView.InvalidateBounds();
        verticalScrollBar.ForceUpdate();;
    }

    public void resetScrollBarPos()
    {
        verticalScrollBar.barSize = 1.0f;
        verticalScrollBar.value = 0.0f;
        scrollView.ResetPosition();
    }
}
