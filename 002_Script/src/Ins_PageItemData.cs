/*
 * Holds one page's data: its template and optional custom layout, its ordered slots, a page
 * background override and its content items. The content items are not stored in the page but in
 * the parent Ins_InsData's content item collection, keyed by this page's GUID. AddSlotData makes
 * the page own a slot by setting the slot's back-reference, and UpdateSlotLayout pads the list
 * with empty slots up to the template's count. InitWithXml and WriteToXml round-trip the page as a
 * "Page" element with "Slot" children. Both InitWithXml and the content item lookups need
 * ParentInsData to be set first, which the constructor does.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Script.InstructionMaker.DataV2;
using Zenject;

/// <summary>
/// One page of the instruction: its layout, its slots (steps) and, through the document's content
/// items, the texts and images placed on it.
/// </summary>
public class Ins_PageItemData : GUIDBasedItemDataBase
{
    /// <summary>
    /// The order here is the slots' order on the page, and GetSlotIndex and WriteToXml use that
    /// order.
    /// </summary>
    private readonly List<Ins_SlotItemData> m_slotDataList = new List<Ins_SlotItemData>();

    /// <summary>
    /// Raised only by NotifyLayoutChanged, which UpdateSlotLayout calls when asked to; none of the
    /// setters raise it.
    /// </summary>
    public event Action OnLayoutChanged;

    public Ins_PageItemData(Ins_InsData insData)
    {
        ParentInsData = insData;
    }

    public Ins_InsData ParentInsData { get; set; }

    /// <summary>
    /// Defaults to OneByOne, which is also what the single-slot Initialize overload sets.
    /// </summary>
    public Ins_PageDesign_TemplateT Template { get; set; } = Ins_PageDesign_TemplateT.OneByOne;

    /// <summary>
    /// Null means no custom layout, and only then is the attribute left out of the XML. It is
    /// passed to NumSubItems to count the template's slots.
    /// </summary>
    public string CustomLayoutId { get; set; }

    public List<Ins_SlotItemData> SlotDataList => m_slotDataList;

    /// <summary>
    /// A page without steps (a cover or a page of images); templates do not apply to it.
    /// </summary>
    public bool IsNonStepPage { get; set; }

    public bool CanApplyTemplate => !IsNonStepPage;

    public bool CanHaveStep => !IsNonStepPage;

    /// <summary>
    /// Stays true until InitWithXml reads a BgImageId attribute. While it is true, WriteToXml
    /// writes no background id even if one is set.
    /// </summary>
    public bool IsUseGlobalStyle { get; set; } = true;

    public byte[] PageBgImageData { get; set; }

    public string PageBgImageId { get; set; }

    /// <summary>
    /// Recomputed on every read from Template and CustomLayoutId.
    /// </summary>
    public int GetNumSlotsOfTemplate => Template.NumSubItems(CustomLayoutId);

    /// <summary>
    /// Counts the slots that hold a step; e.g. three slots whose middle one is empty give 2.
    /// </summary>
    public int GetNumSlotsNonEmpty
    {
        get
        {
            int count = 0;
            foreach (var slot in m_slotDataList)
            {
                if (!slot.IsEmptySlot)
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// The texts and images placed on this page.
    /// </summary>
    public List<IContentItemData> ContentItemDataList
    {
        get
        {
            // Returns the collection's list for this page's GUID. When there is no parent or no
            // entry it returns a new empty list, so adding to that result stores nothing.
            if (ParentInsData != null && ParentInsData.ContentItemCollectionData.TryGetAllContentItemsForParent(GUID, out var items))
            {
                return items;
            }
            return new List<IContentItemData>();
        }
    }

    /// <summary>
    /// Returns -1 when the slot is not on this page.
    /// </summary>
    public int GetSlotIndex(Ins_SlotItemData slotData)
    {
        return m_slotDataList.IndexOf(slotData);
    }

    public void AddSlotData(List<Ins_SlotItemData> slotDataList)
    {
        // Each slot is re-parented to this page, but a slot already on another page is not taken
        // out of that page's list.
        foreach (var slot in slotDataList)
        {
            slot.ParentPageItemData = this;
            m_slotDataList.Add(slot);
        }
    }

    /// <summary>
    /// Fills the page's free places with empty slots, up to its template's count.
    /// </summary>
    public void UpdateSlotLayout(bool notify)
    {
        // A non-step page never gets slots, and the loop only adds, so a page with more slots than
        // its template keeps them all. E.g. a 4-slot template on a page with 1 slot adds 3 empty
        // slots.
        while (CanHaveStep && m_slotDataList.Count < GetNumSlotsOfTemplate)
        {
            AddSlotData(new List<Ins_SlotItemData> { new Ins_SlotItemData() });
        }
        if (notify)
        {
            NotifyLayoutChanged();
        }
    }

    public void NotifyLayoutChanged()
    {
        OnLayoutChanged?.Invoke();
    }

    /// <summary>
    /// Single-slot shortcut that uses the OneByOne template and no custom layout.
    /// </summary>
    public void Initialize(Ins_SlotItemData slotData, List<IContentItemData> contentItems = null)
    {
        Initialize(Ins_PageDesign_TemplateT.OneByOne, null, new List<Ins_SlotItemData> { slotData }, contentItems);
    }

    /// <summary>
    /// Takes the slots and moves the content items onto this page.
    /// </summary>
    public void Initialize(Ins_PageDesign_TemplateT template, string customLayoutId, List<Ins_SlotItemData> slotDataList, List<IContentItemData> contentItems = null)
    {
        Template = template;
        CustomLayoutId = customLayoutId;
        // Replaces the old slots rather than appending to them.
        m_slotDataList.Clear();
        AddSlotData(slotDataList);
        if (contentItems != null)
        {
            // Walks a copy, so removing items from the collection cannot change the sequence being
            // iterated, e.g. when passed another page's ContentItemDataList. Each item leaves its
            // old parent's entry before it is added under this page's GUID, which needs
            // ParentInsData to be set.
            foreach (var item in contentItems.ToArray())
            {
                ParentInsData.ContentItemCollectionData.RemoveContentItem(item.ParentGUID, item);
                ParentInsData.ContentItemCollectionData.AddToContentItems(GUID, item);
            }
        }
    }

    public void InitWithXml(XmlElement element)
    {
        // GUID and Template keep their current values when their attributes are missing or cannot
        // be parsed.
        if (Ins_InsData.TryParseGuidFromXMLNode(element, out Guid guid))
        {
            GUID = guid;
        }
        if (Enum.TryParse(element.GetAttribute("Template"), out Ins_PageDesign_TemplateT template))
        {
            Template = template;
        }
        // Unlike Template, these two fields are reset from the element every time: a missing
        // attribute sets null or false.
        CustomLayoutId = element.HasAttribute("CustomLayoutId") ? element.GetAttribute("CustomLayoutId") : null;
        // Only the exact string "True", which is what WriteToXml writes, marks a non-step page.
        IsNonStepPage = element.GetAttribute("NonStep") == "True";
        if (element.HasAttribute("BgImageId"))
        {
            // A page's own background turns off the global style. PageBgImageData is set from
            // whatever TryGetImageData hands back through its out parameter, whether or not the id
            // is found.
            IsUseGlobalStyle = false;
            PageBgImageId = element.GetAttribute("BgImageId");
            ParentInsData.ImageResources.TryGetImageData(PageBgImageId, out var data);
            PageBgImageData = data;
        }
        // Slots are rebuilt from each "Slot" child in document order, and each slot reads its own
        // step.
        m_slotDataList.Clear();
        foreach (XmlNode slotNode in element.SelectNodes("Slot"))
        {
            var slot = new Ins_SlotItemData();
            slot.InitWithXml(ParentInsData, (XmlElement)slotNode);
            AddSlotData(new List<Ins_SlotItemData> { slot });
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // Optional attributes are written only when they differ from InitWithXml's fallbacks, so
        // reading the element back restores the same values.
        XmlElement element = xmlDoc.CreateElement("Page");
        element.SetAttribute("GUID", GUID.ToString());
        element.SetAttribute("Template", Template.ToString());
        if (CustomLayoutId != null)
        {
            element.SetAttribute("CustomLayoutId", CustomLayoutId);
        }
        if (IsNonStepPage)
        {
            element.SetAttribute("NonStep", "True");
        }
        // Both conditions are needed: a page that uses the global style writes no id, even if it
        // still holds one.
        if (!IsUseGlobalStyle && PageBgImageId != null)
        {
            element.SetAttribute("BgImageId", PageBgImageId);
        }
        foreach (var slot in m_slotDataList)
        {
            slot.WriteToXml(xmlDoc, element);
        }
        parentNode.AppendChild(element);
    }

    /// <summary>
    /// Zenject placeholder factory whose one argument is the parent Ins_InsData, matching the
    /// constructor.
    /// </summary>
    public class Factory : PlaceholderFactory<Ins_InsData, Ins_PageItemData>
    {
    }
}
