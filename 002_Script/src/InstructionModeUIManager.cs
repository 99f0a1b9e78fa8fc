using UnityEngine;

/// <summary>
/// The instruction maker's screen: which of its two modes, step editor or page design, is shown.
/// Current is set while the instruction maker is open.
/// </summary>
public class InstructionModeUIManager : MonoBehaviour
{
    public enum ModeT
    {
        StepEditor,
        PageDesign
    }

    public static InstructionModeUIManager Current { get; private set; }

    public ModeT Mode { get; set; }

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
