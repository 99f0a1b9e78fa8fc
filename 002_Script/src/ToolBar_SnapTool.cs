using Studio.Connectivity;
using UnityEngine;

/// <summary>
/// The connect tool's bar: the connection point picked first (From) and second (To), each with the
/// offset of the picked spot along a long connection, and whether the next pick is the second.
/// Current is set while it is shown.
/// </summary>
public class ToolBar_SnapTool : MonoBehaviour
{
    public static ToolBar_SnapTool Current { get; private set; }

    public bool IsSecondClick { get; set; }

    public IConnectivity FromConnectivity { get; set; }

    public Vector3 FromOffset { get; set; }

    public IConnectivity ToConnectivity { get; set; }

    public Vector3 ToOffset { get; set; }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
