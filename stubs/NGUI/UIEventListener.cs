// Stand-in for NGUI's UIEventListener: passes the widget kit's messages (click, hover, drag end) to delegates.
using UnityEngine;

/// <summary>
/// NGUI's listener also has press, select, drag, drop, scroll and key delegates.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onHover;
    public VoidDelegate onDragEnd;

    private void OnClick()
    {
        onClick?.Invoke(gameObject);
    }

    private void OnHover(bool isOver)
    {
        onHover?.Invoke(gameObject, isOver);
    }

    private void OnDragEnd()
    {
        onDragEnd?.Invoke(gameObject);
    }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }
}
