using UnityEngine;

/// <summary>
/// A popup item with a check mark and a submenu part (a trash button) that can be shown or hidden.
/// </summary>
public class Ins_MenuItem_Style : SBMenuItem
{
    public UIButton m_Button_Trash;

    public bool IsShowSubMenu
    {
        get => m_Button_Trash != null && m_Button_Trash.gameObject.activeSelf;
        set
        {
            if (m_Button_Trash != null)
            {
                m_Button_Trash.gameObject.SetActive(value);
            }
        }
    }

    public void showCheck(bool isShow)
    {
        Transform check = transform.Find("check");
        if (check != null)
        {
            check.gameObject.SetActive(isShow);
        }
    }

    /// <summary>
    /// Draws the item's widgets at the given depth and above.
    /// </summary>
    public void UpdateDepth(int depth)
    {
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
        {
            widget.depth = depth++;
        }
    }
}
