/*
 * Writes a user palette folder holding one box4.dat line and marks that palette's only BL-mode
 * category as a shape favourite. The palettes are then saved with writeFolderToLocal, and the
 * folder file is loaded into a new bucket to check that the favourite category index was written.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Studio.Tests.Palettes
{
    public class BucketLibraryTests
    {
        [Fact]
        public void FavouriteCategoryOfAUserPaletteIsWrittenToItsFile()
        {
            var container = PaletteScene.Load(out var root, r => PaletteScene.Write(r, "data/Palettes/Folders/Castle Bits", "box4.dat\t4\n"));
            var library = container.Resolve<BucketLibrary>();
            library.CurrentPalette = container.Resolve<PaletteDataBase>().GetPalette("Castle Bits").RootBucket;

            var favorites = new BucketLibrary_FavoritePref();
            // The palette's one part gives exactly one category, so Single holds.
            favorites.AddToFavorite_Shape(library.CategoriesForBLMode.Single().Index);
            Assert.Equal("Box", favorites.FavoriteBuckets_Shape.Single().BucketName);
            container.Resolve<PaletteDataBase>().writeFolderToLocal();

            var bucket = container.Resolve<Bucket_Factory>().Create();
            bucket.loadFromLocal(Path.Combine(root, "data", "Palettes", "Folders", "Castle Bits"), true);
            Assert.Equal(new[] { library.CategoriesForBLMode.Single().Index }, bucket.FavoriteCategoryList_Shape);
        }
    }
}
