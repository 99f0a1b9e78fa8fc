/*
 * Checks LDrawPathLibrary's name-to-path lookup over the test LDraw tree copied into app/ldraw. It
 * covers case-insensitive names, subfolder path types, the LOD1 path chosen by getPartPath's
 * second argument, a custom parts folder, and null for names that cannot be resolved. The second
 * test shows that parts in the NewParts update folders stay unknown until both indexes are
 * generated and initFromLocal reads them.
 */
using System.IO;
using Xunit;

namespace Studio.Tests.LDraw
{
    public class PathLibraryTests
    {
        [Fact]
        public void PartNamesResolveThroughTheCachedIndexLod1IndexAndCustomFolders()
        {
            var container = LDrawScene.Load(out var root);
            var library = container.Resolve<LDrawPathLibrary>();
            var ldraw = Path.Combine(root, "app", "ldraw");

            // The container's binding and the static Instance are the same object.
            Assert.Same(library, LDrawPathLibrary.Instance);
            // The index line with two fields is skipped; the lines after it still load.
            Assert.Equal(Path.Combine(ldraw, "p/square.dat"), library.getPartPath("SQUARE.DAT"));
            Assert.Equal(Path.Combine(ldraw, "parts/s/box4s01.dat"), library.getPartPath("s/box4s01.dat"));
            Assert.Equal(LDrawPathLibrary.PathType.Parts_S, library.getPathType("s/box4s01.dat"));
            // With true the lookup returns the copy under p/48 instead of p/.
            Assert.Equal(Path.Combine(ldraw, "p/48/square.dat"), library.getPartPath("square.dat", true));
            Assert.Equal(Path.Combine(root, "data", "CustomParts", "parts", "mybrick.dat"), library.getPartPath("mybrick.dat"));
            Assert.Null(library.getPartPath("broken.dat"));
            Assert.Null(library.getPartPath("nosuchpart.dat"));
        }

        [Fact]
        public void NewPartsIndexesAreBuiltFromTheUpdateFoldersAndRead()
        {
            var container = LDrawScene.Load(out var root);
            var library = container.Resolve<LDrawPathLibrary>();
            var newParts = Path.Combine(root, "data", "NewParts");
            Assert.Null(library.getPartPath("newbox.dat"));

            library.GenerateIndexForNewPartsFolder();
            library.GenerateIndexForNewPartsFolder_LOD1();
            // The indexes just generated are read here, and only after this call does newbox.dat
            // resolve.
            library.initFromLocal();

            Assert.Equal(Path.Combine(newParts, "Updates/2/parts/newbox.dat"), library.getPartPath("newbox.dat"));
            Assert.Equal(LDrawPathLibrary.PathType.Parts, library.getPathType("newbox.dat"));
            // The LOD1 index lists paths relative to the new-parts folder and is read back against it.
            Assert.Equal(Path.Combine(newParts, "Updates/2/p/newsquare.dat"), library.getPartPath("newsquare.dat", true));
        }
    }
}
