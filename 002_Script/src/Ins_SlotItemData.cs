/*
 * Links a page to at most one step and keeps the step's ParentSlotItemData pointing back at the
 * slot whenever a step is placed; the slot round-trips as a "Slot" element that has a "Step" child
 * only when filled.
 */
using System.Xml;

/// <summary>
/// A place on a page: it holds one step, or none (an empty slot).
/// </summary>
public class Ins_SlotItemData
{
    /// <summary>
    /// Null means an empty slot, so IsForStep and IsEmptySlot are always opposites.
    /// </summary>
    private Ins_StepItemData m_stepItemData;

    public Ins_SlotItemData()
    {
    }

    public Ins_SlotItemData(Ins_StepItemData stepItemData)
    {
        AddContentData(stepItemData);
    }

    public Ins_PageItemData ParentPageItemData { get; set; }

    public Ins_StepItemData StepItemData => m_stepItemData;

    public bool IsForStep => m_stepItemData != null;

    public bool IsEmptySlot => m_stepItemData == null;

    /// <summary>
    /// Puts the step in this slot.
    /// </summary>
    public void AddContentData(Ins_StepItemData stepItemData)
    {
        // Passing null empties the slot, but a step taken out this way keeps its
        // ParentSlotItemData pointing here.
        m_stepItemData = stepItemData;
        if (stepItemData != null)
        {
            stepItemData.ParentSlotItemData = this;
        }
    }

    public void InitWithXml(Ins_InsData insData, XmlElement element)
    {
        // Only the first "Step" child is read. Without one the slot is left as it is.
        XmlElement stepElement = element.SelectSingleNode("Step") as XmlElement;
        if (stepElement != null)
        {
            var stepItemData = new Ins_StepItemData(insData);
            stepItemData.InitWithXml(stepElement);
            AddContentData(stepItemData);
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement element = xmlDoc.CreateElement("Slot");
        // An empty slot writes a bare element, which InitWithXml reads back as empty.
        m_stepItemData?.WriteToXml(xmlDoc, element);
        parentNode.AppendChild(element);
    }
}
