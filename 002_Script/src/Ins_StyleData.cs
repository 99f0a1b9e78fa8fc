/*
 * Holds the instruction-wide page background: the id read from the element's BgImageId attribute
 * and the image bytes looked up for it. WriteToXML writes the id back onto the given element only
 * when one is set. Listeners hear of changes only when NotifyChangedAll is called.
 */
using System;
using System.Xml;

/// <summary>
/// The instruction's global style: the page background image that pages without their own style
/// use.
/// </summary>
public class Ins_StyleData
{
    public event Action OnChanged;

    public Ins_StyleData()
    {
    }

    public Ins_StyleData(Ins_InsData insData, XmlElement element)
    {
        if (element.HasAttribute("BgImageId"))
        {
            PageBgImageId = element.GetAttribute("BgImageId");
            insData.ImageResources.TryGetImageData(PageBgImageId, out var data);
            PageBgImageData = data;
        }
    }

    public byte[] PageBgImageData { get; set; }

    public string PageBgImageId { get; set; }

    public void NotifyChangedAll()
    {
        OnChanged?.Invoke();
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode node)
    {
        // The node is cast to XmlElement, so the caller must pass an element. Nothing is written
        // when no id is set.
        if (PageBgImageId != null)
        {
            ((XmlElement)node).SetAttribute("BgImageId", PageBgImageId);
        }
    }
}
