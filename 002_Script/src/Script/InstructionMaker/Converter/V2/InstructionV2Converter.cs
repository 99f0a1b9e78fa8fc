/*
 * Converts an instruction XML document to the V2 layout on a clone, leaving the caller's document
 * unchanged. ConvertToV2 checks for the Instruction root and its Pages child and adds a
 * ContentItems element if it is absent. It then gives each Page, and the first Step of each Slot,
 * a GUID attribute whenever Ins_InsData.TryParseGuidFromXMLNode finds none. Last, it moves the
 * Text and Image children of every Slot into ContentItems, tagging each one with a ParentGUID
 * taken from the slot's Step, or from its Page when there is no Step. The GUID pass has to run
 * first, because the migration throws on a Page or Step without a GUID.
 */
using System;
using System.Xml;

namespace Script.InstructionMaker.Converter.V2
{
        public static class InstructionV2Converter
        {
                public static XmlDocument ConvertToV2(XmlDocument xmlDoc)
                {
                        // Work happens on a deep copy, and that copy is what gets returned.
                        var copyXMLData = xmlDoc.Clone() as XmlDocument;

                        var rootNode = copyXMLData.SelectSingleNode("Instruction");
                        if (rootNode == null)
                                throw new XmlException("Invalid Instructions data format: Missing rootNode node. Instruction");


                        var pagesNode = rootNode.SelectSingleNode("Pages");

                        if (pagesNode == null)
                                throw new XmlException("Invalid Instructions data format: Missing Pages node. Pages");

                        // ContentItems must exist before the migration step, which throws without
                        // it.
                        if (rootNode.SelectSingleNode("ContentItems") == null)
                        {
                                //Create ContentItems
                                var newContentItemsNode = copyXMLData.CreateElement("ContentItems");
                                rootNode.AppendChild(newContentItemsNode);
                        }

                        var pageNodes = pagesNode.SelectNodes("Page");

                        // With no pages there is nothing to migrate, so the copy comes back with
                        // only the ContentItems element added.
                        if (pageNodes == null || pageNodes.Count == 0)
                                return copyXMLData;

                        // Add GUIDs for all pages
                        foreach (XmlNode pageNode in pageNodes)
                        {
                                // A GUID that already parses is kept, and only a page without one
                                // gets a new random GUID.
                                if (!Ins_InsData.TryParseGuidFromXMLNode(pageNode, out _))
                                        ((XmlElement)pageNode).SetAttribute("GUID", Guid.NewGuid().ToString());

                                // Add Guid for all Step
                                var slotNodeList = pageNode.SelectNodes("Slot");
                                if (slotNodeList == null || slotNodeList.Count == 0)
                                        continue;

                                foreach (XmlNode slotNode in slotNodeList)
                                {
                                        var stepNode = slotNode.SelectSingleNode("Step");

                                        // A slot without a Step is left alone here, and its items
                                        // are later parented to the page GUID.
                                        if (stepNode != null && !Ins_InsData.TryParseGuidFromXMLNode(stepNode, out _))
                                                ((XmlElement)stepNode).SetAttribute("GUID", Guid.NewGuid().ToString());
                                }
                        }

                        // Clean up
                        copyXMLData.MigrateElementsFromSlotToContentItems("Text", "Image");

                        return copyXMLData;
                }

                /// <summary>
                /// Extension on the prepared document. It expects what ConvertToV2 sets up first:
                /// the root and Pages nodes, a ContentItems node, and a parseable GUID on every
                /// Page and on every Slot's first Step. A missing ContentItems node or a missing
                /// GUID raises an XmlException.
                /// </summary>
                private static void MigrateElementsFromSlotToContentItems(this XmlDocument xmlDocument, params string[] elementNames)
                {
                        var rootNode = xmlDocument.SelectSingleNode("Instruction");
                        var pagesNode = rootNode.SelectSingleNode("Pages");
                        var contentItemsNode = rootNode.SelectSingleNode("ContentItems");

                        if (contentItemsNode == null)
                                throw new XmlException("Invalid Instructions data format: Missing ContentItemsNode. ContentItems");

                        var pageNodes = pagesNode.SelectNodes("Page");

                        if (pageNodes == null)
                                return;

                        // Move the element nodes.
                        foreach (XmlNode pageNode in pageNodes)
                        {
                                if(!Ins_InsData.TryParseGuidFromXMLNode(pageNode,out var pageGuid))
                                        throw new XmlException("Invalid Instructions data format: Page node missing GUID attribute.");

                                var slotNodeList = pageNode.SelectNodes("Slot");

                                if (slotNodeList == null || slotNodeList.Count == 0)
                                        continue;

                                foreach (XmlNode slotNode in slotNodeList)
                                {
                                        var stepNode = slotNode.SelectSingleNode("Step");
                                        // The page GUID is the default parent for this slot's
                                        // items, so a slot without a Step attaches them to the
                                        // page.
                                        var parentGuid = pageGuid;

                                        if (stepNode != null)
                                        {
                                                // When the slot has a Step, that step's GUID
                                                // is the ParentGUID value for this slot's items.
                                                if (!Ins_InsData.TryParseGuidFromXMLNode(stepNode, out parentGuid))
                                                        throw new XmlException("Invalid Instructions data format: Step node missing GUID attribute.");
                                        }

                                        foreach (var elementName in elementNames)
                                        {
                                                var elementNodes = slotNode.SelectNodes(elementName);
                                                if (elementNodes == null)
                                                        return;

                                                foreach (XmlNode elementNode in elementNodes)
                                                {
                                                        ((XmlElement)elementNode).SetAttribute("ParentGUID", parentGuid.ToString());
                                                        // The element, carrying its children and the new
                                                        // ParentGUID, is detached from the slot and appended
                                                        // at the end of ContentItems. Items therefore land
                                                        // in page, slot, then name order, so a slot's Text
                                                        // items come before its Image items. For example,
                                                        // with page P and a slot holding Step S and one
                                                        // Text, the Text moves with ParentGUID S.
                                                        slotNode.RemoveChild(elementNode);
                                                        contentItemsNode.AppendChild(elementNode);
                                                }
                                        }
                                }
                        }
                }
        }
}
