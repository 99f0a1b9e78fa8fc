// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): writes an LxfmlDoc as LXFML
// text, the form LxfmlReader reads, optionally with the model outline and named selection sets of bricks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;

namespace PartnerTools.LxfmlReader.Runtime
{
    /// <summary>
    /// Turns an LxfmlDoc into LXFML text through an XmlDocument. It writes Bricks with their Parts,
    /// Decorations and Bones (bone matrices through LxfmlTransformation.Format), then, when asked,
    /// the ModelOutline groups recursively as BrickRef uuids, and then any selection sets. Null
    /// attribute values become empty strings. A doc without a brick list gives false and a null
    /// xml.
    /// </summary>
    public static class LxfmlWriter
    {
        public static bool TryWrite(LxfmlDoc doc, out string xml, bool writeModelOutline,
            IDictionary<string, List<Guid>> selectionSets, bool indent)
        {
            xml = null;
            if (doc?.Bricks == null)
            {
                return false;
            }

            var document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
            var root = Append(document, document, "LXFML", ("versionMajor", "9"), ("versionMinor", "0"));
            var bricks = Append(document, root, "Bricks");
            foreach (var brick in doc.Bricks)
            {
                var brickElement = Append(document, bricks, "Brick", ("uuid", brick.Uuid.ToString()),
                    ("designID", brick.DesignId));
                foreach (var part in brick.Parts)
                {
                    var materials = string.Join(",", (part.Materials ?? new List<LxfmlMaterial>()).ConvertAll(m => m.ColorId.ToString()));
                    var partElement = Append(document, brickElement, "Part", ("uuid", part.Uuid.ToString()),
                        ("designID", part.PartDesignId), ("materials", materials), ("type", part.PartType.ToString()));
                    foreach (var decoration in part.Decorations ?? new List<LxfmlDecoration>())
                    {
                        Append(document, partElement, "Decoration", ("imageId", decoration.imageId),
                            ("surfaceName", decoration.surfaceName));
                    }

                    foreach (var bone in part.Bones)
                    {
                        Append(document, partElement, "Bone", ("uuid", bone.Uuid.ToString()),
                            ("transformation", LxfmlTransformation.Format(bone.Transformation)));
                    }
                }
            }

            if (writeModelOutline && doc.ModelOutlinerRootGroups != null)
            {
                var outline = Append(document, root, "ModelOutline");
                foreach (var group in doc.ModelOutlinerRootGroups)
                {
                    WriteGroup(document, outline, group);
                }
            }

            if (selectionSets != null)
            {
                var sets = Append(document, root, "SelectionSets");
                foreach (var (name, uuids) in selectionSets)
                {
                    var set = Append(document, sets, "SelectionSet", ("name", name));
                    foreach (var uuid in uuids)
                    {
                        Append(document, set, "BrickRef", ("uuid", uuid.ToString()));
                    }
                }
            }

            using var writer = new StringWriter();
            using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = indent }))
            {
                document.Save(xmlWriter);
            }

            xml = writer.ToString();
            return true;
        }

        private static void WriteGroup(XmlDocument document, XmlNode parent, LxfmlModelOutlineGroup group)
        {
            var element = Append(document, parent, "Group", ("name", group.Name ?? ""));
            foreach (var brick in group.Bricks)
            {
                Append(document, element, "BrickRef", ("uuid", brick.Uuid.ToString()));
            }

            foreach (var child in group.Children)
            {
                WriteGroup(document, element, child);
            }
        }

        private static XmlElement Append(XmlDocument document, XmlNode parent, string name,
            params (string name, string value)[] attributes)
        {
            var element = document.CreateElement(name);
            foreach (var (attributeName, value) in attributes)
            {
                element.SetAttribute(attributeName, value ?? "");
            }

            parent.AppendChild(element);
            return element;
        }
    }
}
