using UnityEngine;

/// <summary>
/// The search box of the step list; Current is set while it is shown, SearchKeyword holds the last search.
/// </summary>
public class StepList_SearchBox : MonoBehaviour
{
    public static StepList_SearchBox Current { get; private set; }

    public static string SearchKeyword { get; private set; } = "";

    public void Search(string keyword)
    {
        SearchKeyword = keyword;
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
