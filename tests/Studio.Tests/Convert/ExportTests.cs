/*
 * Loads house.ldr through LDrawScene and registers it as the loaded file. It exports the file
 * through the IObjSceneWriter and IColladaExportService the scene binds, then reads the written
 * files back. The checks cover vertices and materials, geometry reuse and material binding, the
 * camera and up axis, and an animated export that must leave the loaded model's steps untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using Script.Services;
using Script.Services.ColladaExport;
using Studio.Tests.LDraw;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Convert
{
    /// <summary>
    /// The loaded model exported as OBJ and as Collada, through the writers the start binds.
    /// </summary>
    public class ExportTests
    {
        [Fact]
        public void TheLoadedModelWritesAsObjWithOneMaterialForEachColour()
        {
            var container = LDrawScene.Load(out var root);
            var file = LoadFile(container, Path.Combine(root, "models", "house.ldr"));
            // The box model is optimized before writing; the vertex count asserted below is for
            // that mesh.
            container.Resolve<ModelLibrary>().GetModelForFileName("box4.dat").optimize(true);
            var objPath = Path.Combine(root, "export", "house.obj");
            // The export folder is created first so the writer has somewhere to put the file.
            Directory.CreateDirectory(Path.GetDirectoryName(objPath));

            HostScene.RunFramesUntilDone(container.Resolve<IObjSceneWriter>().WriteSceneAsObjAsync(objPath, Matrix4x4.identity));

            var obj = File.ReadAllLines(objPath);
            // The OBJ's first line refers to the .mtl with the same base name, which
            // ChangeExtension reads below.
            Assert.Equal("mtllib house.mtl", obj[0]);
            // Three boxes of 20 face vertices and 4 red top vertices each; the red tops all join material 4.
            Assert.Equal(3 * 24, obj.Count(l => l.StartsWith("v ")));
            // There is one usemtl per colour, in the order the colours first appear.
            Assert.Equal(new[] { "usemtl 4", "usemtl 1", "usemtl 2" }, obj.Where(l => l.StartsWith("usemtl")).ToArray());
            // The material file defines exactly the three materials the OBJ uses.
            Assert.Equal(3, File.ReadAllLines(Path.ChangeExtension(objPath, ".mtl")).Count(l => l.StartsWith("newmtl")));
        }

        [Fact]
        public void TheModelExportsAsColladaForARenderWithEachPartPlacedAndTheCamera()
        {
            var container = LDrawScene.Load(out var root);
            var file = LoadFile(container, Path.Combine(root, "models", "house.ldr"));
            var path = Path.Combine(root, "export", "house.dae");

            var export = container.Resolve<IColladaExportService>().ExportColladaForRenderAsync(path, file,
                new CameraInformation { Position = new Vector3(0, -100, -200) }, new KOGRendererConfig(), false);
            HostScene.RunFramesUntilDone(export);

            var document = new XmlDocument();
            document.Load(path);
            var names = new XmlNamespaceManager(document.NameTable);
            // The Collada schema namespace is registered under the prefix "c", because the XPath
            // queries below can only match namespaced elements through a prefix.
            names.AddNamespace("c", "http://www.collada.org/2005/11/COLLADASchema");
            // One geometry for the box, placed three times, each bound to its colour's material.
            Assert.Single(document.SelectNodes("//c:library_geometries/c:geometry", names));
            // Each node holding an instance_geometry is one placed part.
            var placed = document.SelectNodes("//c:node[c:instance_geometry]", names);
            Assert.Equal(3, placed.Count);
            Assert.Equal(new[] { "#material-4", "#material-1", "#material-2" },
                placed.Cast<XmlElement>().Select(n => ((XmlElement)n.SelectSingleNode(".//c:instance_material[@symbol='part']", names)).GetAttribute("target")));
            Assert.NotNull(document.SelectSingleNode("//c:node/c:instance_camera", names));
            Assert.Equal("Y_UP", document.SelectSingleNode("//c:up_axis", names).InnerText);
        }

        [Fact]
        public void AnAnimatedRenderShowingTheBuildExportsItsCopyAndLeavesTheModelAsItWas()
        {
            var container = LDrawScene.Load(out var root);
            var file = LoadFile(container, Path.Combine(root, "models", "house.ldr"));
            var path = Path.Combine(root, "export", "house.dae");
            // An animated render that shows the building sequence part by part.
            var config = new KOGRendererConfig
            {
                IsAnim = true, Anim_IsShowBuildingSeq = true, Anim_BuildingSeqType = KOGRendererConfig.BuildingSeqType.ByPart
            };

            HostScene.RunFramesUntilDone(container.Resolve<IColladaExportService>().ExportColladaForRenderAsync(path, file, new CameraInformation(), config, false));

            var document = new XmlDocument();
            document.Load(path);
            // GetElementsByTagName matches by element name without a namespace manager, which is
            // enough to count placements.
            Assert.Equal(3, document.GetElementsByTagName("instance_geometry").Count);
            // The loaded model keeps its own two steps.
            Assert.Equal(2, file.ActiveModel.Steps.Count);
        }

        /// <summary>
        /// Constructing the LDrawFile starts loading. Frames are pumped with 5 ms sleeps until the
        /// active model is fully loaded, and the test fails after 10 seconds. Only then is the file
        /// registered through ILoadedFileServiceSetter, so the services never see a half-loaded
        /// model.
        /// </summary>
        internal static LDrawFile LoadFile(Zenject.DiContainer container, string path)
        {
            var file = new LDrawFile(path);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!file.ActiveModel.IsFullyLoaded)
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                PlayerLoopStandIn.RunFrame();
                // The sleep gives the loading work time between frames.
                Thread.Sleep(5);
            }

            container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(file);
            return file;
        }
    }
}
