/*
 * Keeps content items grouped by parent GUID and loads them from, and writes them to, XML. Loading
 * rebuilds the groups from the Text elements only and files each item under the ParentGUID it
 * read. Adding and removing can raise OnContentItemChanged when asked to. Writing puts every item
 * under one ContentItems element, so the grouping survives only through each item's own data.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zenject;

namespace Script.InstructionMaker.DataV2
{
    public class ContentItemCollectionData : IContentItemCollectionData, IXMLInitializable, IXMLWritable
    {
        /// <summary>
        /// Lists are created on first add and stay in the map even after they become empty.
        /// </summary>
        private readonly Dictionary<Guid, List<IContentItemData>> _parentContentItems = new();
        private readonly Ins_InsData _insData;
        public event Action<IContentItemData> OnContentItemChanged;

        /// <summary>
        /// Each read builds a new flattened list. Changes to that list do not affect the
        /// collection.
        /// </summary>
        public ICollection<IContentItemData> AllContentItems
        {
            get
            {
                var list = new List<IContentItemData>();
                foreach (var contentItems in _parentContentItems.Values)
                {
                    list.AddRange(contentItems);
                }

                return list;
            }
        }

        public ContentItemCollectionData(Ins_InsData insData)
        {
            _insData = insData;
        }

        /// <summary>
        /// Existing items are discarded first. Only direct Text children are read, and each is
        /// filed under the ParentGUID that Ins_TextItemData reads.
        /// </summary>
        public void InitWithXml(XmlElement xmlElement)
        {
            _parentContentItems.Clear();
            XmlNodeList xmlNodeList = null;
            xmlNodeList = xmlElement.SelectNodes("Text");
            if (xmlNodeList != null)
            {
                for (var i = 0; i < xmlNodeList.Count; i++)
                {
                    var contentItem = new Ins_TextItemData(_insData, xmlNodeList.Item(i) as XmlElement);
                    AddToContentItems(contentItem.ParentGUID, contentItem);
                }
            }
        }

        /// <summary>
        /// The item's ParentGUID is overwritten with the key it is filed under. The same item can
        /// be added more than once, because nothing checks for duplicates.
        /// </summary>
        public void AddToContentItems(Guid parentGUID, IContentItemData contentItem, bool notify = false)
        {
            contentItem.ParentGUID = parentGUID;
            if (!_parentContentItems.TryGetValue(parentGUID, out var contentItems))
            {
                contentItems = new List<IContentItemData>();
                _parentContentItems[parentGUID] = contentItems;
            }

            contentItems.Add(contentItem);
            if (notify)
            {
                NotifyContentItemsChanged(contentItem);
            }
        }

        /// <summary>
        /// An unknown parent is ignored. The event still fires when notify is true, even if nothing
        /// was removed.
        /// </summary>
        public void RemoveContentItem(Guid parentGUID, IContentItemData contentItem, bool notify = false)
        {
            if (_parentContentItems.TryGetValue(parentGUID, out var contentItems))
            {
                contentItems.Remove(contentItem);
            }

            if (notify)
            {
                NotifyContentItemsChanged(contentItem);
            }
        }

        private void NotifyContentItemsChanged(IContentItemData contentItemData)
        {
            OnContentItemChanged?.Invoke(contentItemData);
        }

        /// <summary>
        /// Returns the live internal list, so changes made by the caller change the collection.
        /// </summary>
        public bool TryGetAllContentItemsForParent(Guid parentGUID, out List<IContentItemData> contentItems)
        {
            return _parentContentItems.TryGetValue(parentGUID, out contentItems);
        }

        public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            // Validate parameters
            if (xmlDoc == null) throw new ArgumentNullException(nameof(xmlDoc));
            if (parentNode == null) throw new ArgumentNullException(nameof(parentNode));

            // Create an element node that will serve as the container
            XmlElement contentItemsElement = xmlDoc.CreateElement("ContentItems");
            // The container is appended before it is filled, and it is added even when there are
            // no items.
            parentNode.AppendChild(contentItemsElement);

            // Iterate over the dictionary of content items by parent GUID
            foreach (var entry in _parentContentItems)
            {
                // Iterate over each content item
                foreach (var contentItem in entry.Value)
                {
                    // Delegate to the content item's own WriteToXml method, using contentItemsElement as the parent node
                    contentItem.WriteToXml(xmlDoc, contentItemsElement);
                }
            }
        }

        /// <summary>
        /// Zenject factory that builds a collection bound to a given Ins_InsData.
        /// </summary>
        public class Factory : PlaceholderFactory<Ins_InsData, ContentItemCollectionData>
        {
        }
    }
}
