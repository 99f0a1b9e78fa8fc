/*
 * Imports an LXF or LXFML file as an LDraw file whose active model, named "Imported", holds the
 * file's groups and loose bricks. An LXF archive is scanned for the LXFML entry and an optional
 * modelOutliner.json. When that JSON has a root node, its group tree replaces the groups read from
 * the LXFML. Convert first turns each root group into a sub-model part, recursing through child
 * groups, and then adds the remaining bricks. One set of brick Uuids is shared across the whole
 * pass, so each brick ends up in exactly one place. Every sub-model, and the active model itself,
 * is registered with the model library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Ionic.Zip;
using Newtonsoft.Json;
using Script.Supports;
using Studio.Application.Services;
using UnityEngine;
using Zenject;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using LxfmlReader = PartnerTools.LxfmlReader.Runtime.LxfmlReader;

namespace PartnerTool.LxfmlSupport
{
    public class LxfmlConverter : ILxfmlConverter
    {
        /// <summary>
        /// These are the entry names matched exactly, including case, against each file in the LXF
        /// zip archive.
        /// </summary>
        private const string LxfmlFilenameInLxf = "IMAGE100.LXFML";
        private const string ModelOutlinerFilenameInLxf = "modelOutliner.json";

        private readonly ILDrawPartLxfmlConversionService _partConverterUtility;
        private readonly IFileSystemService _fileSystemService;
        private readonly IModelLibrary _modelLibrary;

        public LxfmlConverter(ILDrawPartLxfmlConversionService partConverterUtility,
            IFileSystemService fileSystemService, IModelLibrary modelLibrary)
        {
            _partConverterUtility = partConverterUtility;
            _fileSystemService = fileSystemService;
            _modelLibrary = modelLibrary;
        }

        public LDrawFile Convert(string path)
        {
            var lxfmlDoc = GetLxfmlDoc(path);
            LDrawFile file = new LDrawFile();
            var activeModel = new LDrawStep();
            var subModels = new List<LDrawModel>();
            // The set is shared by every CreateGroup call and by the loose-brick loop. A brick
            // claimed by any group is therefore skipped later, and a duplicated Uuid is converted
            // only once.
            var uniqueBricks = new HashSet<Guid>();

            // Groups are handled before loose bricks so that grouped bricks are claimed by their
            // group rather than placed at the top level.
            foreach (var lxfmlGroup in lxfmlDoc.ModelOutlinerRootGroups)
            {
                var group = CreateGroup(lxfmlGroup, subModels, uniqueBricks);
                activeModel.addSubPrimitive(@group);
            }

            foreach (var lxfmlBrick in lxfmlDoc.Bricks)
            {
                if (uniqueBricks.Contains(lxfmlBrick.Uuid))
                {
                    continue;
                }
                uniqueBricks.Add(lxfmlBrick.Uuid);
                var part = _partConverterUtility.LxfmlBrickToLDraw(lxfmlBrick);
                // A brick the service cannot convert is still marked as seen, so it is not tried
                // again.
                if (part == null)
                {
                    continue;
                }

                activeModel.addSubPrimitive(part);
            }

            var ldrawModel = new LDrawModel
            {
                IsParsed = true,
                FileName = "Imported"
            };
            ldrawModel.addStep(activeModel);
            file.AddSubModel(ldrawModel);
            // The "Imported" model is added first and then the sub-models, in the order
            // CreateGroup collected them.
            subModels.ForEach(m => file.AddSubModel(m));
            file.ActiveModel = ldrawModel;
            _modelLibrary.AddSubModel(ldrawModel, false);
            return file;
        }

        /// <summary>
        /// Child groups are built before this group's own bricks. A brick listed in both a child
        /// and its parent therefore stays in the child. The sub-model is appended after its
        /// children, so a root R with child C gives the list [C, R]. A group with a null name is
        /// called "Group".
        /// </summary>
        private LDrawPart CreateGroup(LxfmlModelOutlineGroup lxfmlGroup, List<LDrawModel> subModels,
            HashSet<Guid> uniqueBricks)
        {
            var subModelStep = new LDrawStep();
            var groupName = lxfmlGroup.Name ?? "Group";

            var subModel = new LDrawModel
            {
                IsParsed = true,
                ModelName = groupName,
                ldrawModelName = groupName,
                Description = groupName,
                FileName = groupName,
                ModelNameWOExt = groupName,
                IsSubModel = true
            };
            subModel.addStep(subModelStep);

            var part = new LDrawPart
            {
                PartName = groupName,
                Model = subModel
            };

            // First process all child groups recursively
            if (lxfmlGroup.Children?.Count > 0)
            {
                foreach (var childGroup in lxfmlGroup.Children)
                {
                    var childPart = CreateGroup(childGroup, subModels, uniqueBricks);
                    subModelStep.addSubPrimitive(childPart);
                }
            }

            // Appending here, after the children, puts each sub-model after all of its descendants
            // in the list.
            subModels.Add(subModel);

            // Then process bricks
            foreach (var brick in lxfmlGroup.Bricks)
            {
                if (uniqueBricks.Contains(brick.Uuid))
                {
                    continue;
                }

                uniqueBricks.Add(brick.Uuid);
                var lDrawPart = _partConverterUtility.LxfmlBrickToLDraw(brick);

                if (lDrawPart == null)
                {
                    continue;
                }

                subModelStep.addSubPrimitive(lDrawPart);
            }
            
            // Each group's sub-model is registered with the model library as soon as it is
            // complete, before its parent is.
            _modelLibrary.AddSubModel(subModel, false);
            return part;
        }

        /// <summary>
        /// Reads either format into an LxfmlDoc. Only LXF archives can supply a model outliner. A
        /// file type other than LXF or LXFML raises an IOException, and a document the reader
        /// cannot parse raises an Exception.
        /// </summary>
        private LxfmlDoc GetLxfmlDoc(string filePath)
        {
            var doc = new XmlDocument();
            // With no resolver, the XmlDocument does not load external DTDs or entities referenced
            // by the file.
            doc.XmlResolver = null;

            ModelOutliner modelOutliner = null;
            // The extension is lowercased, so ".LXF" and ".lxf" are treated the same.
            var extension = Path.GetExtension(filePath).ToLower();
            if (extension == ".lxf")
            {
                var zip = new ZipFile(filePath);
                foreach (var zipEntry in zip)
                {
                    if (zipEntry.FileName == LxfmlFilenameInLxf)
                    {
                        using (var stream = new MemoryStream())
                        {
                            zipEntry.Extract(stream);
                            // After Extract the stream position is at the end, so its bytes are
                            // copied into a fresh stream at position zero. Otherwise Load would
                            // find nothing to read.
                            doc.Load(new MemoryStream(stream.ToArray()));
                            continue;
                        }
                    }

                    if (zipEntry.FileName == ModelOutlinerFilenameInLxf)
                    {
                        using (var stream = new MemoryStream())
                        {
                            zipEntry.Extract(stream);
                            // The outliner entry is decoded from UTF-8 bytes as JSON into a
                            // ModelOutliner.
                            modelOutliner =
                                JsonConvert.DeserializeObject<ModelOutliner>(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
                        }
                    }
                }

                zip.Dispose();
            }
            else if (extension == ".lxfml")
            {
                var stream = _fileSystemService.GetFileStream(filePath);
                doc.Load(stream);
            }
            else
            {
                throw new IOException("Unsupported file type. Please use LXF or LXFML files.");
            }

            if (LxfmlReader.TryRead(doc, out var lxfmlDoc))
            {
                if (modelOutliner != null)
                {
                    OverrideGroupsFromModelOutliner(lxfmlDoc, modelOutliner);
                }

                return lxfmlDoc;
            }

            throw new Exception("LxfmlReader failed to parse xml document");
        }

        /// <summary>
        /// Uses the first node marked "root". Without one, the groups from the LXFML are kept. The
        /// root's own bricks are dropped, and only its child groups become the document's root
        /// groups.
        /// </summary>
        private static void OverrideGroupsFromModelOutliner(LxfmlDoc lxfmlDoc, ModelOutliner modelOutliner)
        {
            var rootGenericNode = modelOutliner.Model.FirstOrDefault(m => m.NodeType == "root");
            if (rootGenericNode == null)
            {
                return;
            }

            var lxfmlModelGroup = GetGroupsFromModelOutliner(lxfmlDoc, rootGenericNode);
            lxfmlDoc.ModelOutlinerRootGroups = lxfmlModelGroup.Children;
        }

        /// <summary>
        /// Any node that is neither "group" nor "root" yields null, and the caller drops it. Null
        /// Bricks or Children arrays are treated as empty. Each brick reference is matched to a
        /// document brick by Uuid with a linear search through the whole brick list.
        /// </summary>
        private static LxfmlModelOutlineGroup GetGroupsFromModelOutliner(LxfmlDoc lxfmlDoc,
            ModelOutliner.GenericNode node)
        {
            if (node.NodeType != "group" && node.NodeType != "root")
            {
                return null;
            }

            var group = new LxfmlModelOutlineGroup
            {
                Name = node.Name,
            };

            var bricks = new List<LxfmlBrick>();
            foreach (var brick in node.Bricks ?? new ModelOutliner.BrickNode[0])
            {
                // Find returns null for a uuid with no matching brick; such a brick is skipped.
                var foundBrick = lxfmlDoc.Bricks.Find(b => b.Uuid == brick.LegoBrick);
                if (foundBrick != null)
                    bricks.Add(foundBrick);
            }

            group.Bricks = bricks;

            var children = new List<LxfmlModelOutlineGroup>();
            foreach (var child in node.Children ?? new ModelOutliner.GenericNode[0])
            {
                var modelOutlinerGroup = GetGroupsFromModelOutliner(lxfmlDoc, child);
                if (modelOutlinerGroup != null)
                {
                    children.Add(modelOutlinerGroup);
                }
            }

            group.Children = children;

            return group;
        }
    }
}
