using System;
using UnityEngine;

/// <summary>
/// The older sign-in dialog (prefab "UI Elements/LogInDialog", under PanelForOverlay); current is the open one.
/// </summary>
public class LogInDialog : MonoBehaviour
{
    public static LogInDialog current;

    public event Action onSuccessLogIn;

    public event Action onCancel;

    public static LogInDialog Instantiate()
    {
        var gameObject = (GameObject)Instantiate(Resources.Load("UI Elements/LogInDialog"));
        gameObject.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = Vector3.zero;
        current = gameObject.GetComponent<LogInDialog>();
        return current;
    }

    void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
