// Stand-in for NGUI's UICamera: the pointer state and the messages the widget kit sends to widgets.
// Notify is how a click or hover reaches a widget here. filterEventNotifyByTag is this program's addition to the
// kit: while it holds tags, only objects under an object with one of those tags get messages (an open popup
// blocks the rest of the UI).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
    }

    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void MoveDelegate(Vector2 delta);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    // The camera of the UI the current event came through.
    public static Camera currentCamera;

    public static List<string> filterEventNotifyByTag = new List<string>();
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static GameObject selectedObject;
    // While set (the window lost focus), widgets get no events.
    public static bool ignoreAllEvents;
    public static MoveDelegate onMouseMove;
    // Raised by the kit when the pointer enters or leaves a widget, and when a widget is pressed or released.
    public static BoolDelegate onHover;
    public static BoolDelegate onPress;
    public static KeyCodeDelegate onKey;

    public static bool IsFilteredOut(GameObject go)
    {
        if (filterEventNotifyByTag.Count == 0)
        {
            return false;
        }
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            if (filterEventNotifyByTag.Contains(t.gameObject.tag))
            {
                return false;
            }
        }
        return true;
    }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy || IsFilteredOut(go))
        {
            return;
        }
        currentTouch.current = go;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
