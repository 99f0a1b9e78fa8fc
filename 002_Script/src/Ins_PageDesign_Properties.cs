using UnityEngine;

/// <summary>
/// The inspector panel of the page design; current is set while it is open.
/// </summary>
public class Ins_PageDesign_Properties : MonoBehaviour
{
    public static Ins_PageDesign_Properties current { get; private set; }

    public bool IsHide { get; set; }

    private void Awake()
    {
        current = this;
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
