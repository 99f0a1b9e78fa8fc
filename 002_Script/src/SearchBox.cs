using UnityEngine;

/// <summary>
/// The parts search box of the building palette; Current is set while it is shown.
/// </summary>
public class SearchBox : MonoBehaviour
{
    public static SearchBox Current { get; private set; }

    public void setFocus(bool isFocused)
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
