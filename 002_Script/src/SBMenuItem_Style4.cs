using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A popup item that opens a submenu built from subItems.
/// </summary>
public class SBMenuItem_Style4 : SBMenuItem
{
    public List<SBMenuItemInfo> subItems = new List<SBMenuItemInfo>();

    /// <summary>
    /// Builds the submenu: one child item a non-divider entry, under the child "subMenu" when there is one.
    /// </summary>
    public void init()
    {
        Transform parent = transform.Find("subMenu") ?? transform;
        foreach (SBMenuItemInfo info in subItems)
        {
            if (info.IsDivider)
            {
                continue;
            }

            GameObject go = new GameObject(info.Text);
            go.transform.SetParent(parent, false);
            SBMenuItem item = go.AddComponent<SBMenuItem>();
            item.OriginalText = info.Text;
            item.mValue = info.Value;
        }
    }
}
