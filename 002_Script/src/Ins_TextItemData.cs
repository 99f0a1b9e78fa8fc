/*
 * Holds a text content item. The base class reads the shared fields from XML and the element's
 * inner text becomes Text, which is written back as a "Text" element carrying its own GUID and its
 * parent's GUID.
 */
using System.Xml;
using Script.InstructionMaker.DataV2;

/// <summary>
/// A text placed on a page or beside a step.
/// </summary>
public class Ins_TextItemData : ContentItemDataBase
{
    private readonly Ins_InsData m_insData;

    public Ins_TextItemData(Ins_InsData insData, XmlElement element)
    {
        m_insData = insData;
        // The virtual InitWithXml is called from the constructor, so the element is parsed as soon
        // as the item exists.
        InitWithXml(element);
    }

    public string Text { get; set; }

    public override void InitWithXml(XmlElement xmlElement)
    {
        base.InitWithXml(xmlElement);
        Text = xmlElement.InnerText;
    }

    public override void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement element = xmlDoc.CreateElement("Text");
        element.SetAttribute("GUID", GUID.ToString());
        element.SetAttribute("ParentGUID", ParentGUID.ToString());
        // Null text is written as empty, so it reads back as an empty string, not null.
        element.InnerText = Text ?? "";
        parentNode.AppendChild(element);
    }
}
