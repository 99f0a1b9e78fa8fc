/*
 * Covers ModelLibrary's lookup and cache. A part asked for by name is read in the background,
 * returned as one cached instance whatever the letter case, and optimized without an explicit
 * call. Sub-models added with AddSubModel take the place of library parts with the same name until
 * they are removed or cleared. WaitUntil and Loaded come from the static imports.
 */
using Xunit;
using static Studio.Tests.LDraw.GeometryTests;
using static Studio.Tests.LDraw.ModelFileTests;

namespace Studio.Tests.LDraw
{
    public class ModelLibraryTests
    {
        [Fact]
        public void AQueuedPartIsLoadedOnTheLoaderThreadCachedAndOptimizedInTheBackground()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();

            // The first ask queues the file for the loader thread.
            library.GetModelForFileName("3003.dat");
            WaitUntil(() => library.isModelLoaded("3003.dat"));

            // An upper-case name finds the same cached model.
            var brick = library.GetModelForFileName("3003.DAT");
            Assert.Same(brick, library.GetModelForFileName("3003.dat"));
            Assert.Equal("3003.dat", brick.FileName);
            Assert.Equal("3003", brick.ModelName);
            WaitUntil(() => Loaded(brick));
            WaitUntil(() => library.IsModelOptimized(brick));
            // The scaled square's two triangles and the part's own two.
            Assert.Equal(12, brick.m_indexArray_face.Length);
            Assert.Equal(new UnityEngine.Vector3(40, 24, 40), brick.Bounds.size);
        }

        [Fact]
        public void SubModelsShadowLibraryPartsAndLeaveWithTheirFile()
        {
            var container = LDrawScene.Load(out _);
            var library = container.Resolve<ModelLibrary>();
            var tower = new LDrawModel();
            tower.initWithLines(new[] { "0 Tower", "0 Name: Tower.ldr" });
            tower.FileName = "Tower.ldr";
            // Two distinct models with one file name, to show which one a lookup returns.
            var brick = new LDrawModel { FileName = "3003.dat" };
            var otherBrick = new LDrawModel { FileName = "3003.dat" };

            library.AddSubModel(tower);
            library.AddSubModel(brick);
            library.AddSubModel(otherBrick);

            Assert.True(tower.IsSubModel);
            Assert.True(library.isModelLoaded("tower.ldr"));
            Assert.Same(tower, library.GetModelForFileName("TOWER.LDR"));
            Assert.False(library.isNewFileName("tower.ldr"));
            // A sub-model named like a library part is used in its place; without replace the first stays.
            Assert.Same(brick, library.GetModelForFileName("3003.dat"));
            // Passing true replaces the earlier entry of the same name.
            library.AddSubModel(otherBrick, true);
            Assert.Same(otherBrick, library.GetModelForFileName("3003.dat"));

            // Once 3003.dat is removed and the rest cleared, tower.ldr has no model and counts as
            // a new name again, while 3003.dat still does not count as new.
            library.removeSubModel("3003.dat");
            library.clearSubModelLibrary();
            Assert.Null(library.GetModelForFileName("tower.ldr"));
            Assert.True(library.isNewFileName("tower.ldr"));
            Assert.False(library.isNewFileName("3003.dat"));
        }
    }
}
