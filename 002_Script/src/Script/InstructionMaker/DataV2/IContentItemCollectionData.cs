using System;
using System.Collections.Generic;
using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// The content items of an instruction document, grouped by the GUID of their parent.
    /// </summary>
    public interface IContentItemCollectionData
    {
        event Action<IContentItemData> OnContentItemChanged;

        ICollection<IContentItemData> AllContentItems { get; }

        void InitWithXml(XmlElement xmlElement);

        void AddToContentItems(Guid parentGUID, IContentItemData contentItem, bool notify = false);

        void RemoveContentItem(Guid parentGUID, IContentItemData contentItem, bool notify = false);

        bool TryGetAllContentItemsForParent(Guid parentGUID, out List<IContentItemData> contentItems);

        void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode);
    }
}
