/*
 * Exercises the model optimizer from loading to meshes. Each test loads the first scene through
 * LDrawScene and gets ModelLibrary and LDrawPathLibrary from its container. It then loads a part
 * or builds an LDrawModel from lines, and polls until that model and every referenced part model
 * are read. Finally it checks the vertex, index and colour arrays, Unity meshes and bounds that
 * optimize leaves behind. Setting LibraryMode to 2 selects the non-smoothing path, while the
 * textured test relies on the library's own main-thread optimizer. Loaded is the shared recursive
 * readiness check, also imported by ModelLibraryTests.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Studio.Tests.LDraw.ModelFileTests;

namespace Studio.Tests.LDraw
{
    public class GeometryTests
    {
        [Fact]
        public void APartOptimizesAlongTheSimplePathIntoArraysMeshesAndBounds()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();
            // Below quality 3 the program optimizes without smoothing (GameWorld sets the mode).
            container.Resolve<LDrawPathLibrary>().LibraryMode = 2;
            // The result of this call is discarded; the WaitUntil below polls the same call
            // together with Loaded until both hold.
            library.isModelLoaded("box4.dat");
            WaitUntil(() => library.isModelLoaded("box4.dat") && Loaded(library.GetModelForFileName("box4.dat")));
            var box = library.GetModelForFileName("box4.dat");

            // The assertions read the arrays straight after this call, so the test depends on
            // optimize(true) having finished when it returns.
            box.optimize(true);

            // Four side quads and the scaled bottom square, each corner kept per quad.
            Assert.Equal(20, box.m_vertexArray_face.Length);
            // Five quads at two triangles of three indices give 5 × 2 × 3 = 30, and five quads at
            // four corners give 20 vertices.
            Assert.Equal(30, box.m_indexArray_face.Length);
            // Six entries, all colour code 4, matching the six vertices of MeshForColoredFace
            // checked below.
            Assert.Equal(new[] { 4, 4, 4, 4, 4, 4 }, box.m_colorArray_coloredface);
            Assert.Equal(8, box.m_vertexArray_edge.Length);
            // A size of 24 in y centred at 12 puts the box from y 0 to 24; x and z run from -10 to
            // 10.
            Assert.Equal(new Vector3(0, 12, 0), box.Bounds.center);
            Assert.Equal(new Vector3(20, 24, 20), box.Bounds.size);
            // triangles holds three indices per triangle, so 30 / 3 = 10 matches the index array
            // above.
            Assert.Equal(10, box.MeshForFace.triangles.Length / 3);
            Assert.Equal(new Vector3(20, 24, 20), box.MeshForFace.bounds.size);
            Assert.Equal(8, box.MeshForEdge.GetIndices(0).Length);
            Assert.Equal(6, box.MeshForColoredFace.vertexCount);
        }

        [Fact]
        public void QuadsSplitInvertedPartsFlipAndOversizedPartsAreDivided()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();
            container.Resolve<LDrawPathLibrary>().LibraryMode = 2;
            // The first square is plain, the second follows INVERTNEXT, and the third has a
            // negative m00 that mirrors it in x.
            var flip = new LDrawModel();
            flip.initWithLines(new[]
            {
                "0 Flip test",
                "1 16 0 0 0 1 0 0 0 1 0 0 0 1 square.dat",
                "0 BFC INVERTNEXT",
                "1 16 0 10 0 1 0 0 0 1 0 0 0 1 square.dat",
                "1 16 0 20 0 -1 0 0 0 1 0 0 0 1 square.dat",
            });
            WaitUntil(() => Loaded(flip));

            flip.optimize(true);

            // Each quad gives two triangles (0,1,2)(2,3,0); INVERTNEXT and a mirroring matrix reverse both.
            Assert.Equal(new[] { 0, 1, 2, 2, 3, 0, 6, 5, 4, 4, 7, 6, 10, 9, 8, 8, 11, 10 }, flip.m_indexArray_face);

            var big = new LDrawModel();
            // 17000 unit quads in a row along x, quad i spanning x from i to i+1, need 17000 × 6 =
            // 102000 face indices in all.
            big.initWithLines(new[] { "0 Big test" }.Concat(Enumerable.Range(0, 17000)
                .Select(i => $"4 16 {i} 0 0 {i + 1} 0 0 {i + 1} 0 1 {i} 0 1")).ToArray());

            big.optimize(true);

            // 6 indices a quad: the first 10833 quads fill the 65000-index array and move to a divided part.
            var divided = Assert.Single(big.subPartsForDividingVertex);
            Assert.True(divided.Model.isDividedModel);
            Assert.Equal(10833 * 4, divided.Model.MeshForFace.vertexCount);
            // (17000 − 10833) × 4 = 24668 vertices stay in big itself.
            Assert.Equal((17000 - 10833) * 4, big.m_vertexArray_face.Length);
            // (Coordinates are read rounded to 0.00001, which a float of this size cannot hold exactly.)
            Assert.Equal(10833f, big.m_vertexArray_face.Min(v => v.x), 2);
            // The bounds take in the divided part's vertices too.
            Assert.Equal(0f, big.Bounds.min.x, 2);
            Assert.Equal(17000f, big.Bounds.max.x, 2);
        }

        [Fact]
        public void ATexturedPartBuildsItsAtlasAndPrintUVsOnTheMainThreadOptimizer()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();
            // A 2 × 1 texture, red at pixel (0,0) and blue at (1,0), is encoded as PNG into the
            // PE_TEX_INFO line so the model carries its own print.
            var print = new Texture2D(2, 1);
            print.SetPixels(new[] { Color.red, Color.blue });
            var printed = new LDrawModel();
            printed.initWithLines(new[]
            {
                "0 Printed tile",
                "0 PE_TEX_PATH -1",
                "0 PE_TEX_INFO " + System.Convert.ToBase64String(print.EncodeToPNG()),
                "3 16 0 0 0 10 0 0 0 0 10 0 0 1 0 0 1",
                "3 16 20 0 0 30 0 0 20 0 10",
            });
            // The atlas exists straight after initWithLines, before any optimize has run.
            Assert.NotNull(printed.Atlas);

            // A model with an atlas is queued for the optimizer's main-thread loop.
            Assert.False(library.IsModelOptimized(printed));
            // No optimize call is made here; running frames lets the queued model be optimized.
            Editor.EditorScene.RunFramesUntil(() => printed.IsOptimized);

            Assert.Equal(2, printed.Atlas.AtlasTexture.width);
            Assert.Equal(Color.blue, printed.Atlas.AtlasTexture.GetPixel(1, 0));
            var mesh = printed.MeshForFace;
            // Only the first triangle has vertices with x below 15, since the second spans x 20 to
            // 30. Its listed UVs (0,0), (1,0) and (0,1), sorted by x and then y, are (0,0), (0,1),
            // (1,0).
            var uvs = Enumerable.Range(0, mesh.vertexCount).Where(i => mesh.vertices[i].x < 15).Select(i => mesh.uv2[i]);
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0) }, uvs.OrderBy(u => u.x).ThenBy(u => u.y));
            // Saved, the printed triangle keeps its six UV values (17 fields); one without UVs stays unprinted (11).
            var written = printed.write(true).Split("\r\n").Where(l => l.StartsWith("3 ")).Select(l => l.Split(' ').Length);
            Assert.Equal(new[] { 11, 17 }, written.OrderBy(n => n));
        }

        [Fact]
        public void AHiddenPartInsideASubModelStaysOutOfTheVisibleBounds()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();
            container.Resolve<LDrawPathLibrary>().LibraryMode = 2;
            // Two box4.dat parts 100 units apart in x; registering inner with AddSubModel lets
            // outer's reference to inner.ldr resolve to it.
            var inner = new LDrawModel();
            inner.initWithLines(new[] { "0 Inner", "0 Name: inner.ldr",
                "1 16 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat", "1 16 100 0 0 1 0 0 0 1 0 0 0 1 box4.dat" });
            inner.FileName = "inner.ldr";
            library.AddSubModel(inner);
            var outer = new LDrawModel();
            outer.initWithLines(new[] { "0 Outer", "1 16 0 0 0 1 0 0 0 1 0 0 0 1 inner.ldr" });
            // Waiting until box4.dat is optimized, so that its bounds exist before any visible
            // bounds are measured.
            WaitUntil(() => Loaded(outer) && library.IsModelOptimized(library.GetModelForFileName("box4.dat")));

            // Both boxes together would span x from -10 to 110, a width of 120. Hiding the second
            // leaves the first box's 20 × 24 × 20.
            inner.SubLDrawPartsList[1].IsHided = true;

            // The outer model's visible box holds the sub-model's visible box only.
            Assert.Equal(new Vector3(20, 24, 20), outer.GetBoundsOfVisibleOnly().size);
        }

        /// <summary>
        /// True only when the model is fully loaded and every LDrawPart in every step has a model
        /// that is itself Loaded. A part whose Model is still null makes the result false, so
        /// WaitUntil keeps polling. Primitives that are not LDrawPart are not checked.
        /// </summary>
        internal static bool Loaded(LDrawModel model)
        {
            return model.IsFullyLoaded && model.Steps.SelectMany(s => s.SubPrimitives).OfType<LDrawPart>()
                .All(p => p.Model != null && Loaded(p.Model));
        }
    }
}
