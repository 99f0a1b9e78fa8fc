using System;
using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// A text or image placed on a page or beside a step; ParentGUID names the page or step.
    /// </summary>
    public interface IContentItemData
    {
        Guid GUID { get; }

        Guid ParentGUID { get; set; }

        void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode);
    }
}
