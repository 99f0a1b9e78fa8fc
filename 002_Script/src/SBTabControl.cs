using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tabs on the widget kit: one button and one content object a tab; the active tab's button is checked and
/// only its content is shown.
/// </summary>
public class SBTabControl : MonoBehaviour
{
    public delegate void TabActivedDelegate(int index);

    public List<SBButton> m_tabButtonList = new List<SBButton>();
    public List<GameObject> m_ContentList = new List<GameObject>();
    public TabActivedDelegate onActived;

    public int ActiveTabIndex { get; private set; } = -1;

    private void Start()
    {
        ConfigTabControl();
    }

    /// <summary>
    /// Hooks each tab button to its tab; called again after the button list changes.
    /// </summary>
    public void ConfigTabControl()
    {
        for (int i = 0; i < m_tabButtonList.Count; ++i)
        {
            int index = i;
            m_tabButtonList[i].onClick.Clear();
            EventDelegate.Add(m_tabButtonList[i].onClick, () => SetActiveTab(index, true));
        }
    }

    /// <summary>
    /// Shows the tab; notify false switches without raising onActived.
    /// </summary>
    public void SetActiveTab(int index, bool notify)
    {
        ActiveTabIndex = index;
        for (int i = 0; i < m_tabButtonList.Count; ++i)
        {
            m_tabButtonList[i].IsChecked = i == index;
        }

        for (int i = 0; i < m_ContentList.Count; ++i)
        {
            if (m_ContentList[i] != null)
            {
                m_ContentList[i].SetActive(i == index);
            }
        }

        if (notify)
        {
            onActived?.Invoke(index);
        }
    }
}
