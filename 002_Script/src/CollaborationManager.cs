using UnityEngine;

/// <summary>
/// A shared editing session on the open model; there is one only while connected.
/// </summary>
public class CollaborationManager : MonoBehaviour
{
    public delegate void VoidDelegate();

    public static CollaborationManager current;

    public VoidDelegate onConnectionStateChanged;

    public bool isConnected { get; private set; }

    private void Awake()
    {
        current = this;
    }

    public void Close()
    {
        if (isConnected)
        {
            isConnected = false;
            onConnectionStateChanged?.Invoke();
        }
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
