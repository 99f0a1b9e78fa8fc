using UnityEngine;

/// <summary>
/// The instruction maker's main menu; Current is set while it is open. Its export window is in no
/// file yet, so export does nothing.
/// </summary>
public class Ins_MainMenu : MonoBehaviour
{
    public static Ins_MainMenu Current { get; private set; }

    public void OnClickExport()
    {
    }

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
