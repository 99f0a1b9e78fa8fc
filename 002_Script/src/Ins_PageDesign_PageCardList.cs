using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The page cards of the page design, one a page of the open model's instruction; Current is set
/// while it is open.
/// </summary>
public class Ins_PageDesign_PageCardList : MonoBehaviour
{
    public static Ins_PageDesign_PageCardList Current { get; private set; }

    public List<Ins_PageItemData> m_pageCardMetaList => Ins_InsData.Current?.PageDataList ?? new List<Ins_PageItemData>();

    public Ins_PageItemData CurrentPageCardMeta { get; private set; }

    /// <summary>
    /// Shows the page of the card.
    /// </summary>
    public void HandleOnClick(Ins_PageItemData pageCardMeta)
    {
        CurrentPageCardMeta = pageCardMeta;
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
