/*
 * Base for content items with their own GUID and a parent GUID. Both start with defaults and are
 * replaced only when matching attributes are present in the XML. Subclasses supply the XML
 * writing.
 */
using System;
using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    public abstract class ContentItemDataBase : IContentItemData, IGUIDBasedItemData, IXMLInitializable, IXMLWritable
    {
        /// <summary>
        /// A fresh GUID is created by default. InitWithXml replaces it only when a GUID attribute
        /// is present.
        /// </summary>
        public Guid GUID { get; protected set; } = Guid.NewGuid();

        public Guid ParentGUID { get; set; } = Guid.Empty;

        public virtual void InitWithXml(XmlElement xmlElement)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException(nameof(xmlElement));
            }

            // Initialize GUID if it exists in the XML
            if (xmlElement.HasAttribute("GUID"))
            {
                // Guid.Parse throws a FormatException if the attribute is present but malformed,
                // so loading stops at that element.
                GUID = Guid.Parse(xmlElement.GetAttribute("GUID"));
            }

            // Initialize ParentGUID if it exists in the XML
            if (xmlElement.HasAttribute("ParentGUID"))
            {
                ParentGUID = Guid.Parse(xmlElement.GetAttribute("ParentGUID"));
            }
        }

        public abstract void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode);
    }
}
