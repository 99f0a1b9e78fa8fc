/*
 * Exports the active model as a Collada 1.4.1 XML file. RunAsync first flattens the model to count
 * parts for progress. It then builds the document skeleton and walks the model tree with
 * AddModelAsync. Each part placement becomes a node through AddPartNode. GeometryFor writes each
 * part model's mesh only once and returns its id from a cache on later placements. Every colour
 * used during the walk is collected in a shared set, and only after the walk is each colour
 * written as an effect and material. Progress is reported and a frame is yielded every 100 placed
 * parts. The folder is created and the document saved at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Cysharp.Threading.Tasks;
using Script.Services.WantedLists;
using Script.UI_Script.Exporter;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

namespace Studio.LcadPath.LDraw
{
    /// <summary>
    /// Writes the active model of a file as a Collada 1.4.1 document: one geometry for each part model (its faces,
    /// and its coloured faces by colour), one node for each placed part with its matrix and colour, and the camera.
    /// </summary>
    public class ColladaExportJob : IColladaExportJob
    {
        /// <summary>
        /// Append creates every element in this namespace.
        /// </summary>
        private const string Namespace = "http://www.collada.org/2005/11/COLLADASchema";
        /// <summary>
        /// Example: with 250 leaf parts, progress is reported and a frame yielded at 100 and 200.
        /// The final 250 of 250 is reported after saving.
        /// </summary>
        private const int PartsPerFrame = 100;

        private readonly string _colladaMeshDirectory;
        private readonly CameraInformation _cameraInformation;
        private readonly ColladaExportJobConfiguration _configuration;
        private readonly IProgress<BasicProgressData> _progressUpdate;
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartOutService _partOutService;

        /// <summary>
        /// Maps each part model to its geometry id, so a model placed many times has its mesh
        /// written once. A model with no vertices is stored as null, and that makes later
        /// placements skip it too. Ids are numbered from the entry count, null entries included.
        /// For example, if the first model has no vertices, the next model gets "geometry-1".
        /// </summary>
        private readonly Dictionary<LDrawModel, string> _geometryIds = new Dictionary<LDrawModel, string>();
        /// <summary>
        /// Every colour code bound to any node. After the walk, each code gets exactly one effect
        /// and one material, written in ascending order. The set is kept for the life of the job.
        /// </summary>
        private readonly SortedSet<int> _colorCodes = new SortedSet<int>();
        private XmlDocument _document;
        /// <summary>
        /// The library_geometries element, which GeometryFor appends meshes to while the tree is
        /// walked.
        /// </summary>
        private XmlElement _geometries;
        /// <summary>
        /// Counts leaf parts placed. Submodel groups, dividing parts and parts with no model are
        /// not counted.
        /// </summary>
        private int _completed;
        private int _total;

        public ColladaExportJob(string colladaMeshDirectory, CameraInformation cameraInformation,
            ColladaExportJobConfiguration exportConfig, IProgress<BasicProgressData> progressUpdate,
            IColorLibrary colorLibrary, IPartOutService partOutService)
        {
            _colladaMeshDirectory = colladaMeshDirectory;
            _cameraInformation = cameraInformation;
            _configuration = exportConfig;
            _progressUpdate = progressUpdate;
            _colorLibrary = colorLibrary;
            _partOutService = partOutService;
            LdrawFile = exportConfig.LDrawFile;
        }

        protected LDrawFile LdrawFile { get; set; }

        protected KOGRendererConfig RenderConfig { get; set; }

        /// <summary>
        /// For viewing: the model is turned so that Y points up, as viewers expect.
        /// </summary>
        protected bool IsForEyeSight { get; set; }

        /// <summary>
        /// Subclasses can override this; the result is written into the scene's extra data as
        /// logo_on_stud.
        /// </summary>
        protected virtual bool IsShowLogoOnStud()
        {
            return _configuration.ShowLogoOnStud;
        }

        public async UniTask RunAsync()
        {
            var parts = new List<LDrawPart>();
            // The model is flattened only to learn the part count for progress. The nodes
            // themselves come from walking the tree in AddModelAsync.
            _partOutService.FlattenModel(LdrawFile.ActiveModel, parts);
            _total = parts.Count;
            _completed = 0;

            _document = new XmlDocument();
            _document.AppendChild(_document.CreateXmlDeclaration("1.0", "utf-8", null));
            // The library elements are created empty up front, so they keep this order in the file
            // even though effects and materials are filled after the walk.
            var root = Append(_document, "COLLADA", ("version", "1.4.1"));
            var asset = Append(root, "asset");
            Append(asset, "up_axis").InnerText = IsForEyeSight ? "Y_UP" : "Z_UP";
            var cameras = Append(root, "library_cameras");
            var effects = Append(root, "library_effects");
            var materials = Append(root, "library_materials");
            _geometries = Append(root, "library_geometries");
            var scenes = Append(root, "library_visual_scenes");
            var scene = Append(scenes, "visual_scene", ("id", "Scene"));

            var transform = Matrix4x4.identity;
            if (IsForEyeSight)
            {
                // Rotating 180 degrees about X and then mirroring X sends a point (1, 2, 3) to (1,
                // -2, -3) and then to (-1, -2, -3).
                transform = Matrix4x4.Scale(new Vector3(-1, 1, 1)) * Matrix4x4.Rotate(Quaternion.Euler(180, 0, 0));
            }

            if (!_configuration.IsRightHanded)
            {
                // The Z flip is applied after any eye-sight transform. On its own it sends (1, 2,
                // 3) to (1, 2, -3).
                transform = Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform;
            }

            var modelNode = Append(scene, "node", ("id", "Model"), ("name", LdrawFile.ActiveModel.FileName ?? "Model"));
            // The walk must finish before effects and materials are written, because it is what
            // fills the colour set.
            await AddModelAsync(LdrawFile.ActiveModel, transform, 0, modelNode);
            AddCamera(cameras, scene);

            foreach (var code in _colorCodes)
            {
                var color = _colorLibrary.GetColorForLDrawCode(code);
                var profile = Append(Append(effects, "effect", ("id", $"effect-{code}")), "profile_COMMON");
                var phong = Append(Append(profile, "technique", ("sid", "common")), "phong");
                // The library colour's r, g, b and a components become the Phong diffuse colour.
                // The effect and material ids match the material targets that AddPartNode binds.
                Append(Append(phong, "diffuse"), "color").InnerText = Numbers(color.r, color.g, color.b, color.a);
                Append(Append(materials, "material", ("id", $"material-{code}")), "instance_effect", ("url", $"#effect-{code}"));
            }

            var technique = Append(Append(scene, "extra"), "technique", ("profile", "Studio"));
            Append(technique, "logo_on_stud").InnerText = IsShowLogoOnStud() ? "true" : "false";
            Append(Append(root, "scene"), "instance_visual_scene", ("url", "#Scene"));

            // GetFullPath makes a bare file name resolve to a real folder; GetDirectoryName would
            // otherwise return an empty string, which CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_configuration.OutputFilePath)));
            _document.Save(_configuration.OutputFilePath);
            _progressUpdate?.Report(new BasicProgressData(_total, _total, "Exporting"));
        }

        private async UniTask AddModelAsync(LDrawModel model, Matrix4x4 parentTransform, int parentColor, XmlElement parentNode)
        {
            // ToList takes a snapshot of every step's sub-parts before any await. A part whose
            // model is null is skipped and not counted.
            foreach (var part in model.Steps.SelectMany(s => s.SubParts).ToList())
            {
                var partModel = part.Model;
                if (partModel == null)
                {
                    continue;
                }

                // The part's own matrix is applied first, then the parent's, so nested parts carry
                // every ancestor's transform.
                var transform = parentTransform * part.TransformMatrix;
                // Colour 16 takes the colour of the part that holds it.
                var color = part.ColorCode == 16 ? parentColor : part.ColorCode;
                // A submodel becomes a named group node. Its contents are walked recursively with
                // the combined transform and the resolved colour, and the group itself is not
                // counted as a part.
                if (partModel.IsRenderedAsSubModel)
                {
                    var groupNode = Append(parentNode, "node", ("name", part.PartName));
                    await AddModelAsync(partModel, transform, color, groupNode);
                    continue;
                }

                if (!partModel.IsOptimized)
                {
                    // The model is optimized before GeometryFor reads its vertex and index arrays.
                    partModel.optimize(true);
                }

                AddPartNode(parentNode, part.PartName, partModel, transform, color);
                // Dividing parts are written as sibling nodes of the part. Each uses the part's
                // transform times its own matrix, and colour 16 takes the part's resolved colour.
                if (partModel.subPartsForDividingVertex != null)
                {
                    foreach (var dividingPart in partModel.subPartsForDividingVertex)
                    {
                        var dividingColor = dividingPart.ColorCode == 16 ? color : dividingPart.ColorCode;
                        if (dividingPart.Model != null)
                        {
                            AddPartNode(parentNode, dividingPart.PartName, dividingPart.Model, transform * dividingPart.TransformMatrix, dividingColor);
                        }
                    }
                }

                if (++_completed % PartsPerFrame == 0)
                {
                    _progressUpdate?.Report(new BasicProgressData(_total, _completed, "Exporting"));
                    await UniTask.Yield();
                }
            }
        }

        private void AddPartNode(XmlElement parentNode, string name, LDrawModel partModel, Matrix4x4 transform, int color)
        {
            // Null means the model has no vertices, so no node is written and no colour is
            // recorded.
            var geometryId = GeometryFor(partModel, out var coloredFaceCodes);
            if (geometryId == null)
            {
                return;
            }

            var node = Append(parentNode, "node", ("name", name));
            // The 16 values are written row by row (m00, m01, m02, m03, then m10 onward), which is
            // the row-major order Collada's matrix element expects.
            Append(node, "matrix").InnerText = Numbers(transform.m00, transform.m01, transform.m02, transform.m03,
                transform.m10, transform.m11, transform.m12, transform.m13,
                transform.m20, transform.m21, transform.m22, transform.m23,
                transform.m30, transform.m31, transform.m32, transform.m33);
            var instance = Append(node, "instance_geometry", ("url", "#" + geometryId));
            var bindings = Append(Append(instance, "bind_material"), "technique_common");
            // Symbol "part" is bound to the placement's colour, and each fixed-colour face group
            // to its own code's material. Every code used is added to the set so that its material
            // exists.
            _colorCodes.Add(color);
            Append(bindings, "instance_material", ("symbol", "part"), ("target", $"#material-{color}"));
            foreach (var code in coloredFaceCodes)
            {
                _colorCodes.Add(code);
                Append(bindings, "instance_material", ("symbol", $"color-{code}"), ("target", $"#material-{code}"));
            }
        }

        /// <summary>
        /// The geometry of a part model, written once: the faces that take the part's colour (symbol "part") and the
        /// faces of a fixed colour (symbol "color-code"). Null for a model without faces.
        /// </summary>
        private string GeometryFor(LDrawModel model, out List<int> coloredFaceCodes)
        {
            coloredFaceCodes = new List<int>();
            var faces = model.m_vertexArray_face ?? Array.Empty<Vector3>();
            var coloredVertices = model.m_vertexArray_coloredface ?? Array.Empty<Vector3>();
            var coloredIndices = model.m_indexArray_coloredface ?? Array.Empty<int>();
            var colors = model.m_colorArray_coloredface ?? Array.Empty<int>();
            var coloredGroups = new SortedDictionary<int, List<int>>();
            // The colour of a triangle is the per-vertex colour of its first index. An index past
            // the end of the colour array gives code 16. Trailing indices that do not form a full
            // triangle are ignored.
            for (var i = 0; i + 2 < coloredIndices.Length; i += 3)
            {
                var code = coloredIndices[i] < colors.Length ? colors[coloredIndices[i]] : 16;
                if (!coloredGroups.TryGetValue(code, out var list))
                {
                    coloredGroups[code] = list = new List<int>();
                }

                // Coloured vertices follow the plain face vertices in the position list, so their
                // indices are shifted. For example, with 10 face vertices, coloured index 2
                // becomes 12.
                list.AddRange(new[] { coloredIndices[i] + faces.Length, coloredIndices[i + 1] + faces.Length, coloredIndices[i + 2] + faces.Length });
            }

            coloredFaceCodes.AddRange(coloredGroups.Keys);
            if (_geometryIds.TryGetValue(model, out var id))
            {
                return id;
            }

            if (faces.Length + coloredVertices.Length == 0)
            {
                _geometryIds[model] = null;
                return null;
            }

            id = $"geometry-{_geometryIds.Count}";
            _geometryIds[model] = id;
            var mesh = Append(Append(_geometries, "geometry", ("id", id), ("name", model.FileName)), "mesh");
            var positions = faces.Concat(coloredVertices).ToArray();
            var source = Append(mesh, "source", ("id", id + "-positions"));
            // The count is the number of floats. For example, 12 positions give 36.
            Append(source, "float_array", ("id", id + "-array"), ("count", (positions.Length * 3).ToString()))
                .InnerText = Numbers(positions.SelectMany(v => new[] { v.x, v.y, v.z }).ToArray());
            var accessor = Append(Append(source, "technique_common"), "accessor", ("source", $"#{id}-array"),
                ("count", positions.Length.ToString()), ("stride", "3"));
            foreach (var axis in new[] { "X", "Y", "Z" })
            {
                Append(accessor, "param", ("name", axis), ("type", "float"));
            }

            Append(Append(mesh, "vertices", ("id", id + "-vertices")), "input", ("semantic", "POSITION"), ("source", $"#{id}-positions"));
            // Plain face indices point into the first block of positions, so they are used
            // unshifted.
            AddTriangles(mesh, id, "part", model.m_indexArray_face ?? Array.Empty<int>());
            foreach (var (code, indices) in coloredGroups)
            {
                AddTriangles(mesh, id, $"color-{code}", indices.ToArray());
            }

            return id;
        }

        private void AddTriangles(XmlElement mesh, string id, string material, int[] indices)
        {
            // Fewer than three indices make no triangle, so no triangles element is written.
            if (indices.Length < 3)
            {
                return;
            }

            // The array is cloned because the model's own index array is passed in, and swapping
            // in place would change the model.
            var ordered = (int[])indices.Clone();
            if (!_configuration.IsClockwise)
            {
                // Swapping the second and third index reverses the winding. For example, (0, 1, 2)
                // becomes (0, 2, 1).
                for (var i = 0; i + 2 < ordered.Length; i += 3)
                {
                    (ordered[i + 1], ordered[i + 2]) = (ordered[i + 2], ordered[i + 1]);
                }
            }

            // Integer division gives the triangle count. For example, 9 indices give 3.
            var triangles = Append(mesh, "triangles", ("material", material), ("count", (ordered.Length / 3).ToString()));
            Append(triangles, "input", ("semantic", "VERTEX"), ("source", $"#{id}-vertices"), ("offset", "0"));
            Append(triangles, "p").InnerText = string.Join(" ", ordered);
        }

        private void AddCamera(XmlElement cameras, XmlElement scene)
        {
            // Without camera information, no camera element or camera node is written.
            if (_cameraInformation == null)
            {
                return;
            }

            var optics = Append(Append(Append(cameras, "camera", ("id", "camera")), "optics"), "technique_common");
            if (_cameraInformation.IsOrthographic)
            {
                // An orthographic camera writes its orthographic size as ymag; otherwise the field
                // of view is written as yfov.
                Append(Append(optics, "orthographic"), "ymag").InnerText = Numbers(_cameraInformation.OrthographicSize);
            }
            else
            {
                Append(Append(optics, "perspective"), "yfov").InnerText = Numbers(_cameraInformation.FieldOfView);
            }

            // The camera matrix comes from position and rotation with unit scale. The model
            // transform is not applied to it.
            var m = Matrix4x4.TRS(_cameraInformation.Position, _cameraInformation.Rotation, Vector3.one);
            var node = Append(scene, "node", ("id", "Camera"));
            Append(node, "matrix").InnerText = Numbers(m.m00, m.m01, m.m02, m.m03, m.m10, m.m11, m.m12, m.m13,
                m.m20, m.m21, m.m22, m.m23, m.m30, m.m31, m.m32, m.m33);
            Append(node, "instance_camera", ("url", "#camera"));
        }

        private static string Numbers(params float[] values)
        {
            // The "R" format and the invariant culture make every number use a dot as the decimal
            // point and parse back to the same float, whatever the system locale.
            return string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        private XmlElement Append(XmlNode parent, string name, params (string name, string value)[] attributes)
        {
            // Attributes are set without a namespace. The element is appended last, so document
            // order follows call order.
            var element = _document.CreateElement(name, Namespace);
            foreach (var (attributeName, value) in attributes)
            {
                element.SetAttribute(attributeName, value);
            }

            parent.AppendChild(element);
            return element;
        }
    }
}
