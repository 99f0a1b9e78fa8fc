using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// Writes its state as a child of the given node of the instruction XML.
    /// </summary>
    public interface IXMLWritable
    {
        void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode);
    }
}
