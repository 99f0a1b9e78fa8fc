using UnityEngine;

/// <summary>
/// The page list panel of the page design; Current is set while it is open.
/// </summary>
public class Ins_PageDesign_Navigator : MonoBehaviour
{
    public static Ins_PageDesign_Navigator Current { get; private set; }

    public bool IsHide { get; set; }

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
