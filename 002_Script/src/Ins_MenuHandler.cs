using UnityEngine;

/// <summary>
/// The menu handler of the instruction-maker scene; Current is set while that scene is open.
/// </summary>
public class Ins_MenuHandler : MonoBehaviour
{
    public static Ins_MenuHandler Current { get; private set; }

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
