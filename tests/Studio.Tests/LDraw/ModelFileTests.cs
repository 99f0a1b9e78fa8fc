/*
 * Checks reading and writing of LDraw text. An .ldr file opens into steps and parts, and an .mpd
 * file into named sub-models. Further tests cover a round trip through Write and initWithLines,
 * number formatting under a comma-decimal culture, and the smoothing optimizer path. WaitUntil,
 * shared with the other LDraw tests, polls a condition every 10 ms and fails the test after 10
 * seconds.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Studio.Tests.LDraw
{
    public class ModelFileTests
    {
        [Fact]
        public void AnLdrOpensIntoStepsAndPartsWhoseModelsTheLibraryLoads()
        {
            var container = LDrawScene.Load(out var root);
            var library = container.Resolve<ModelLibrary>();

            // Step and part fields are checked at once because they come from the file's own
            // lines; each part's Model is read only after IsFullyLoaded.
            var model = new LDrawFile(Path.Combine(root, "models", "house.ldr")).ActiveModel;

            Assert.Equal("house.ldr", model.FileName);
            Assert.Equal("Test house", model.Description);
            // The first step holds one part and the second holds the other two.
            Assert.Equal(new[] { 1, 2 }, model.Steps.Select(s => s.SubPrimitives.Count));
            var parts = model.Steps.SelectMany(s => s.SubPrimitives).Cast<LDrawPart>().ToList();
            Assert.Equal(new[] { 4, 1, 2 }, parts.Select(p => p.ColorCode));
            Assert.Equal(new Vector3(40, 0, -10), parts[1].Position);
            Assert.True(parts[2].IsInverted);
            // As the program does, the open model is polled until its parts' models are read.
            WaitUntil(() => model.IsFullyLoaded);
            var box = parts[0].Model;
            // Same instance: the part uses the library's cached model for box4.dat.
            Assert.Same(library.GetModelForFileName("box4.dat"), box);
            // The catalogue maps box4.dat to BL item bx4, whose name and description the model takes.
            Assert.Equal("bx4", box.ModelName);
            Assert.Equal("Box 4 x 4", box.Description);
        }

        [Fact]
        public void AnMpdOpensWithItsSubModelsResolvedAndAnUnknownPartAsANullModel()
        {
            var container = LDrawScene.Load(out var root);
            var library = container.Resolve<ModelLibrary>();

            var file = new LDrawFile(Path.Combine(root, "models", "castle.mpd"));

            // Index 1 is the second sub-model, while ActiveModel is castle.ldr.
            var tower = file.SubModels[1];
            Assert.Equal("tower.ldr", tower.FileName);
            Assert.True(tower.IsSubModel);
            Assert.Equal("castle.ldr", file.ActiveModel.FileName);
            var parts = file.ActiveModel.Steps.Single().SubPrimitives.Cast<LDrawPart>().ToList();
            // A part takes its model once that model's own parts are loaded.
            WaitUntil(() => file.ActiveModel.IsFullyLoaded);
            // Both tower references resolve to the one sub-model object. The third part names a
            // file that is found nowhere, and it gets a model flagged isNullModel rather than
            // null.
            Assert.Same(tower, parts[0].Model);
            Assert.Same(tower, parts[1].Model);
            Assert.True(parts[2].Model.isNullModel);
            Assert.Equal(2, tower.Steps.Single().SubPrimitives.Count);
        }

        [Fact]
        public void AFileWrittenToLDrawTextReadsBackToTheSameModels()
        {
            var container = LDrawScene.Load(out var root);
            var file = new LDrawFile(Path.Combine(root, "models", "castle.mpd"));
            var text = file.Write();

            var reread = new LDrawFile();
            // The text alone is read back, with no file path behind it.
            reread.initWithLines(text.Split('\n'));
            WaitUntil(() => file.ActiveModel.IsFullyLoaded && reread.ActiveModel.IsFullyLoaded);

            Assert.Equal(new[] { "castle.ldr", "tower.ldr" }, reread.SubModels.Select(m => m.FileName));
            Assert.True(reread.ActiveModel.compare(file.ActiveModel));
            Assert.Equal("Castle", reread.ActiveModel.Description);
            Assert.Equal("Studio tests", reread.ActiveModel.Author);
            // Writing the reread file must reproduce the text exactly, so a second round trip
            // changes nothing.
            Assert.Equal(text, reread.Write());
        }

        [Fact]
        public void AFileReadAndWrittenUnderADecimalCommaLocaleKeepsItsDecimalPoints()
        {
            LDrawScene.Load(out _);
            var previous = CultureInfo.CurrentCulture;
            // de-DE writes 10.5 as 10,5, so this checks that both parsing and Write keep a decimal
            // point; finally restores the culture for later tests.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                var file = new LDrawFile();
                file.initWithLines(new[] { "0 FILE plate.ldr", "1 4 10.5 0 0 0.5 0 0 0 1 0 0 0 1 box4.dat", "4 16 1.5 0 0 2.5 0 0 2.5 0 1 1.5 0 1" });
                var part = (LDrawPart)file.ActiveModel.Steps[0].SubPrimitives[0];

                Assert.Equal(10.5f, part.Position.x);
                Assert.Equal(0.5f, part.TransformMatrix.m00);
                var text = file.Write();
                // Type 1 lines are written with six decimals, and type 4 polygon lines with three.
                Assert.Contains("1 4 10.500000 0.000000 0.000000 0.500000 ", text);
                Assert.Contains("4 16 1.500 0.000 0.000 2.500 ", text);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void APartOptimizesAlongTheSmoothPathIntoMergedVertexAndIndexArrays()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();
            WaitUntil(() => library.isModelLoaded("box4.dat"));
            var box = library.GetModelForFileName("box4.dat");

            // forcedMeshSmooth selects the smoothing path on this model without touching
            // LibraryMode.
            box.forcedMeshSmooth = true;
            box.optimize(true);

            // Four sides of two triangles each, and the bottom square scaled from its primitive: each
            // flat face keeps its four corners once.
            Assert.Equal(20, box.m_vertexArray_face.Length);
            Assert.Equal(30, box.m_indexArray_face.Length);
            // The red top: two triangles sharing two corners.
            Assert.Equal(4, box.m_vertexArray_coloredface.Length);
            Assert.All(box.m_colorArray_coloredface, c => Assert.Equal(4, c));
            // The square's four edges meet at four corners.
            Assert.Equal(4, box.m_vertexArray_edge.Length);
            // Eight indices, two endpoints for each of the four edges, over four shared vertices.
            Assert.Equal(8, box.m_indexArray_edge.Length);
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so one that already holds returns at
            // once.
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(10);
            }
        }
    }
}
