using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// Reads its state from an element of the instruction XML.
    /// </summary>
    public interface IXMLInitializable
    {
        void InitWithXml(XmlElement xmlElement);
    }
}
