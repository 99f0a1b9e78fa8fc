using UnityEngine;

/// <summary>
/// The parts search box of the building palette, on the text field it reads; Current is set while it is shown.
/// </summary>
public class SearchBox : MonoBehaviour
{
    public static SearchBox Current { get; private set; }

    /// <summary>
    /// Gives the text field the keyboard focus, or takes it away.
    /// </summary>
    public void setFocus(bool isFocused)
    {
        GetComponent<UIInput>().isSelected = isFocused;
    }

    /// <summary>
    /// Searches the parts for the keyword ("=function(...)" keywords filter by a rule). The parts
    /// list is in no file of the first commit, so there is nothing to search.
    /// </summary>
    public void Search(string keyword)
    {
    }

    public void SearchAlternatives()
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
