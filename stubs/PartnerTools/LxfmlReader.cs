// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): reads an LXFML document
// (Bricks/Brick/Part/Bone, and the model outline's nested Group elements naming bricks by uuid).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;

namespace PartnerTools.LxfmlReader.Runtime
{
    /// <summary>
    /// Builds an LxfmlDoc from an XmlDocument whose root is LXFML. It reads each Bricks/Brick with
    /// its Part elements (comma-separated material ids, Decoration and Bone children), then the
    /// ModelOutline groups. A group's BrickRef entries are looked up in a uuid map filled while
    /// bricks are read, so bricks must come first, and unknown uuids are skipped. A Bone whose
    /// transformation does not parse makes the whole read return false.
    /// </summary>
    public static class LxfmlReader
    {
        public static bool TryRead(XmlDocument document, out LxfmlDoc lxfmlDoc)
        {
            lxfmlDoc = null;
            var root = document?.DocumentElement;
            if (root == null || root.Name != "LXFML")
            {
                return false;
            }

            var doc = new LxfmlDoc();
            var byUuid = new Dictionary<Guid, LxfmlBrick>();
            foreach (XmlElement brickElement in root.SelectNodes("Bricks/Brick"))
            {
                var brick = new LxfmlBrick
                {
                    DesignId = brickElement.GetAttribute("designID"),
                    Uuid = ReadUuid(brickElement)
                };
                brick.DesignIdFull = brick.DesignId;
                foreach (XmlElement partElement in brickElement.SelectNodes("Part"))
                {
                    var part = ReadPart(partElement);
                    if (part == null)
                    {
                        return false;
                    }

                    brick.Parts.Add(part);
                }

                doc.Bricks.Add(brick);
                byUuid[brick.Uuid] = brick;
            }

            foreach (XmlElement groupElement in root.SelectNodes("ModelOutline/Group"))
            {
                doc.ModelOutlinerRootGroups.Add(ReadGroup(groupElement, null, byUuid));
            }

            lxfmlDoc = doc;
            return true;
        }

        private static LxfmlPart ReadPart(XmlElement element)
        {
            var part = new LxfmlPart
            {
                PartDesignId = element.GetAttribute("designID"),
                Uuid = ReadUuid(element),
                PartType = PartType.Normal
            };
            foreach (var material in element.GetAttribute("materials").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                part.Materials.Add(new LxfmlMaterial { ColorId = int.Parse(material, CultureInfo.InvariantCulture) });
            }

            foreach (XmlElement decoration in element.SelectNodes("Decoration"))
            {
                part.Decorations ??= new List<LxfmlDecoration>();
                part.Decorations.Add(new LxfmlDecoration
                {
                    imageId = decoration.GetAttribute("imageId"),
                    surfaceName = decoration.GetAttribute("surfaceName")
                });
            }

            foreach (XmlElement boneElement in element.SelectNodes("Bone"))
            {
                if (!LxfmlTransformation.TryParse(boneElement.GetAttribute("transformation"), out var matrix))
                {
                    return null;
                }

                part.Bones.Add(new LxfmlBone { Uuid = ReadUuid(boneElement), Transformation = matrix });
            }

            return part;
        }

        private static LxfmlModelOutlineGroup ReadGroup(XmlElement element, LxfmlModelOutlineGroup parent,
            Dictionary<Guid, LxfmlBrick> byUuid)
        {
            var group = new LxfmlModelOutlineGroup { Name = element.GetAttribute("name"), Parent = parent };
            foreach (XmlElement child in element.ChildNodes.OfType())
            {
                if (child.Name == "Group")
                {
                    group.Children.Add(ReadGroup(child, group, byUuid));
                }
                else if (child.Name == "BrickRef" && byUuid.TryGetValue(ReadUuid(child), out var brick))
                {
                    group.Bricks.Add(brick);
                }
            }

            return group;
        }

        private static IEnumerable<XmlElement> OfType(this XmlNodeList nodes)
        {
            foreach (XmlNode node in nodes)
            {
                if (node is XmlElement element)
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// LXFML names things by uuid; older files by a number (refID), which is turned into a fixed Guid.
        /// </summary>
        private static Guid ReadUuid(XmlElement element)
        {
            if (Guid.TryParse(element.GetAttribute("uuid"), out var uuid))
            {
                return uuid;
            }

            return int.TryParse(element.GetAttribute("refID"), out var refId)
                ? new Guid(refId, 0, 0, new byte[8])
                : Guid.NewGuid();
        }
    }
}
