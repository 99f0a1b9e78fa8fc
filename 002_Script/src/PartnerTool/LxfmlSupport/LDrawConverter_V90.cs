/*
 * Converts the active model of an LDraw file into an LXFML XmlDocument. The parts of the active
 * model are walked recursively. A part whose model is a sub-model becomes an outline group, and
 * its children inherit the accumulated transform. Every other part is handed to the part
 * conversion service together with that transform. Bricks go into one flat list and also into the
 * group that holds them, and only groups without a parent are passed to the writer as roots. Parts
 * the service cannot convert are recorded in a collection that is reset at the start of each
 * conversion and read back afterwards through GetMissingPartsInfoFromLastConversion.
 */
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PartnerTools.LxfmlReader.Runtime;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using Script.UI_Script.Exporter;
using Studio.DataModel.Info;
using UnityEngine;
using Zenject;
using LxfmlWriter = PartnerTools.LxfmlReader.Runtime.LxfmlWriter;

namespace PartnerTool.LxfmlSupport
{
    [UsedImplicitly]
    public class LDrawConverter_V90 : LEGOModelImporter.ILDrawConverter
    {
        private readonly ILDrawPartLxfmlConversionService _partConverterUtility;
        public LXFMLVersion LXFMLVersion => LXFMLVersion.Version9_0_Lite;

        /// <summary>
        /// Holds the per-conversion report. ConvertLDrawToLXFML clears it, so it only ever
        /// describes the latest call.
        /// </summary>
        private class MissingPartsCollection
        {
            public void Clear()
            {
                NonExistingParts.Clear();
                MissingParts.Clear();
                MissingAssemblies.Clear();
                MissingDecorations.Clear();
                MissingStickers.Clear();
            }

            public List<PartInfo> NonExistingParts { get; } = new();

            public List<PartInfo> MissingParts { get; } = new();

            public List<PartInfo> MissingAssemblies { get; } = new();

            public List<PartInfo> MissingDecorations { get; } = new();

            public List<PartInfo> MissingStickers { get; } = new();
        }

        private readonly MissingPartsCollection _missingParts = new();

        public LDrawConverter_V90(ILDrawPartLxfmlConversionService partConverterUtility)
        {
            _partConverterUtility = partConverterUtility;
        }

        /// <summary>
        /// Returns null when the writer fails. Otherwise the writer's string output is parsed back
        /// into an XmlDocument for the caller.
        /// </summary>
        public XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name)
        {
            // Clearing comes first so that parts recorded during this conversion are not mixed
            // with those from the previous one.
            _missingParts.Clear();
            if (!LxfmlWriter.TryWrite(ParseLDrawFile(ldrawfile), out var writerOutput, true, null, true))
                {
                Debug.LogError("Failed to write LXFML");
                return null;
                }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(writerOutput);

            return xmlDoc;
        }

        private LxfmlDoc ParseLDrawFile(LDrawFile ldrawFile)
        {
            var (bricks, groups) = ParseLDrawModel(ldrawFile.ActiveModel);

            // Nested groups are reachable through their parent's Children, so only groups whose
            // Parent is null are given to the document as roots.
            var rootGroups = groups.Where(g => g.Parent == null).ToList();
            return new LxfmlDoc()
            {
                Bricks = bricks,
                ModelOutlinerRootGroups = rootGroups
            };
        }

        private (List<LxfmlBrick> bricks, List<LxfmlModelOutlineGroup> groups) ParseLDrawModel(LDrawModel model)
        {
            var bricks = new List<LxfmlBrick>();
            var groups = new List<LxfmlModelOutlineGroup>();

            foreach (var part in model.SubLDrawPartsList)
            {
                var localBricks = new List<LxfmlBrick>();
                var localGroups = new List<LxfmlModelOutlineGroup>();
                // Each top-level part starts from the identity transform with no parent group, so
                // top-level groups become roots.
                RecursivePartConversion(part, Matrix4x4.identity, null, ref localBricks, ref localGroups);
                bricks.AddRange(localBricks);
                groups.AddRange(localGroups);
            }

            return (bricks, groups);
        }

        /// <summary>
        /// For a sub-model, the transforms are combined as ldrawWorldOffset * part.TransformMatrix
        /// before recursing. For example, group A placed at (10,0,0) holding group B at (0,5,0)
        /// gives B's parts a pure translation of (10,5,0). A sub-model part never becomes a brick
        /// itself.
        /// </summary>
        private void RecursivePartConversion(LDrawPart part, Matrix4x4 ldrawWorldOffset,
            LxfmlModelOutlineGroup parent, ref List<LxfmlBrick> bricks, ref List<LxfmlModelOutlineGroup> groups)
        {
            if (part.Model.isSubModel)
            {
                var groupToken = new LxfmlModelOutlineGroup() { Parent = parent, Name = part.PartName };

                groups.Add(groupToken);
                // The group is added to the flat list and also linked to its parent. The flat list
                // lets ParseLDrawFile pick out the roots by their null Parent.
                parent?.Children.Add(groupToken);

                var subLDrawOffset = ldrawWorldOffset * part.TransformMatrix;
                foreach (var subPart in part.Model.SubLDrawPartsList)
                {
                    RecursivePartConversion(subPart, subLDrawOffset, groupToken, ref bricks, ref groups);
                }

                return;
            }

            var lxfmlBrick = _partConverterUtility.LDrawPartToLxfmlBrick(part, ldrawWorldOffset);
            // A null brick means the service could not convert the part. It is recorded as missing
            // only if the part has PartInfo; otherwise it is dropped without a trace.
            if (lxfmlBrick == null)
            {
                if (part?.Model?.PartInfo != null)
                {
                    _missingParts.MissingParts.Add(part.Model.PartInfo);
                }
            }
            else
            {
                bricks.Add(lxfmlBrick);
                // The same brick object is kept in both the flat list and the group, which is how
                // the writer sees the grouping.
                parent?.Bricks.Add(lxfmlBrick);
            }
        }
        
        /// <summary>
        /// The out lists are the collection's own instances, not copies. The next
        /// ConvertLDrawToLXFML clears them, so a caller who needs the results later must copy them
        /// first.
        /// </summary>
        public void GetMissingPartsInfoFromLastConversion(out List<PartInfo> nonExistingPartInfoList,
            out List<PartInfo> missingPartInfoList, out List<PartInfo> missingAssemblyInfoList,
            out List<PartInfo> missingDecorationsInfoList, out List<PartInfo> missingStickersInfoList)
        {
            nonExistingPartInfoList = _missingParts.NonExistingParts;
            missingPartInfoList = _missingParts.MissingParts;
            missingAssemblyInfoList = _missingParts.MissingAssemblies;
            missingDecorationsInfoList = _missingParts.MissingDecorations;
            missingStickersInfoList = _missingParts.MissingStickers;
        }
    }
}
