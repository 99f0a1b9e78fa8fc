using UnityEngine;

/// <summary>
/// The current-colour button of the colour palette; Current is set while it is shown. The colour picker it opens is in no file of the first commit.
/// </summary>
public class CP_CurrentColor : MonoBehaviour
{
    public static CP_CurrentColor Current { get; private set; }

    public void OnClickCurrentColor()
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
