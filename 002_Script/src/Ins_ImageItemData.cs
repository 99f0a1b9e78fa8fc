/*
 * Reads an image item from XML and fills CachedImageData from the instruction's image resources by
 * ImageId; saving writes GUID, ParentGUID and ImageId as an Image element, without the cached
 * bytes.
 */
using System.Xml;
using Script.InstructionMaker.DataV2;

/// <summary>
/// An image placed on a page or beside a step; its bytes live in the document's image resources
/// under ImageId.
/// </summary>
public class Ins_ImageItemData : ContentItemDataBase
{
    public Ins_ImageItemData(Ins_InsData insData, XmlElement element)
    {
        InitWithXml(element);
        // With no ImageId or no matching resource, CachedImageData stays null.
        if (ImageId != null && insData.ImageResources.TryGetImageData(ImageId, out var data))
        {
            CachedImageData = data;
        }
    }

    public string ImageId { get; set; }

    public byte[] CachedImageData { get; set; }

    public override void InitWithXml(XmlElement xmlElement)
    {
        base.InitWithXml(xmlElement);
        // A missing attribute leaves ImageId null, so WriteToXml omits it again.
        ImageId = xmlElement.HasAttribute("ImageId") ? xmlElement.GetAttribute("ImageId") : null;
    }

    public override void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement element = xmlDoc.CreateElement("Image");
        element.SetAttribute("GUID", GUID.ToString());
        element.SetAttribute("ParentGUID", ParentGUID.ToString());
        if (ImageId != null)
        {
            element.SetAttribute("ImageId", ImageId);
        }
        parentNode.AppendChild(element);
    }
}
