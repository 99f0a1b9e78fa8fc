using System.Xml;

/// <summary>
/// A page layout the user made: its id and the number of step slots it holds.
/// </summary>
public class Ins_CustomLayoutData
{
    public string id;

    public int NumSlots;

    public Ins_CustomLayoutData(string id, int numSlots)
    {
        this.id = id;
        NumSlots = numSlots;
    }

    public Ins_CustomLayoutData(XmlElement element)
    {
        id = element.GetAttribute("id");
        int.TryParse(element.GetAttribute("NumSlots"), out NumSlots);
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement element = xmlDoc.CreateElement("CustomLayout");
        element.SetAttribute("id", id);
        element.SetAttribute("NumSlots", NumSlots.ToString());
        parentNode.AppendChild(element);
    }
}
