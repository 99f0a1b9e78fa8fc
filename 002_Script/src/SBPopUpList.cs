using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open list of a popup: its width and items; a selected item goes to the root that opened it.
/// </summary>
public class SBPopUpList : MonoBehaviour
{
    public int mWidth = 160;
    public SBPopupListRoot root;

    public List<GameObject> Items { get; } = new List<GameObject>();

    /// <summary>
    /// Puts the item in the list's flow layout (or the list itself when it has none).
    /// </summary>
    public void addMenuItem(GameObject item)
    {
        UIFlow flow = GetComponentInChildren<UIFlow>();
        item.transform.SetParent(flow != null ? flow.transform : transform, false);
        Items.Add(item);
    }

    public void init()
    {
    }

    public void SelectItem(SBMenuItem item)
    {
        if (root != null)
        {
            root.Select(item);
        }
    }
}
