/*
 * A button that toggles a popup list. Show instantiates listPrefab under the overlay panel, or
 * under this object when there is none, and sets the list's root to this. The list calls Select,
 * which closes it and reports the item to both callbacks; the history callback gets a one-item
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button that opens a popup list (the prefab in listPrefab) and reports the item chosen in it.
/// </summary>
public class SBPopupListRoot : MonoBehaviour
{
    public delegate void SBMenuItemDelegate(SBMenuItem menuItem);
    public delegate void SBMenuItemListDelegate(List<SBMenuItem> itemHistory);

    public GameObject listPrefab;
    public SBMenuItemDelegate onSelectMenuItem;
    public SBMenuItemListDelegate onSelectMenuItemWithHistory;

    /// <summary>
    /// Null while no list is open; isOpen is derived from it.
    /// </summary>
    private SBPopUpList _openList;

    public bool isOpen => _openList != null;

    public void Show()
    {
        // Show does nothing while a list is open or when no prefab is set.
        if (isOpen || listPrefab == null)
        {
            return;
        }

        GameObject go = Instantiate(listPrefab);
        GameObject overlay = GameObject.Find("PanelForOverlay");
        // Passing false keeps the prefab's local layout under the new parent.
        go.transform.SetParent(overlay != null ? overlay.transform : transform, false);
        _openList = go.GetComponent<SBPopUpList>();
        _openList.root = this;
    }

    public void Hide()
    {
        if (_openList != null)
        {
            Destroy(_openList.gameObject);
            _openList = null;
        }
    }

    public void Select(SBMenuItem item)
    {
        // Hiding first means the callbacks already see isOpen as false.
        Hide();
        onSelectMenuItem?.Invoke(item);
        onSelectMenuItemWithHistory?.Invoke(new List<SBMenuItem> { item });
    }

    /// <summary>
    /// Each click toggles the list between shown and hidden.
    /// </summary>
    private void OnClick()
    {
        if (isOpen)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }
}
