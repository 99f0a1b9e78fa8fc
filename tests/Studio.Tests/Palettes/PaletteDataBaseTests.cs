/*
 * Exercises the palette database on scenes loaded from seeded files. It checks which palettes load
 * at start, and how a palette is created, renamed, written and read back through a fresh bucket.
 * It checks that deleting removes the file even when a colon in the name is stored as an
 * underscore, and how hiding and showing a part changes the main palette. It also checks that an
 * unreadable palette file is not overwritten and that a taken name is refused.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Studio.Tests.Palettes
{
    public class PaletteDataBaseTests
    {
        [Fact]
        public void PalettesLoadAtStart()
        {
            var database = PaletteScene.Load(out _, root =>
            {
                // Files under Folders become named palettes; the third column, 2 here, is the
                // quantity the test reads back.
                PaletteScene.Write(root, "data/Palettes/Folders/Castle Bits", "box4.dat\t4\t2\n");
                PaletteScene.Write(root, "data/Palettes/Recent", "box4v.dat\t16\n");
                // Hidden Parts lists box4v.dat, so the main palette checked below leaves it out.
                PaletteScene.Write(root, "data/Palettes/Hidden Parts", "box4v.dat\t16\n");
                PaletteScene.Write(root, "data/ContestPalette/palettes/CastleContest", "box4.dat\t1\n");
                PaletteScene.Write(root, "data/Palettes/MyCollection", "box4.dat\t4\t3\n");
            }).Resolve<PaletteDataBase>();

            var names = database.Palettes.Select(p => p.Name).ToList();
            Assert.Contains("Castle Bits", names);
            Assert.Contains("CastleContest", names);
            // Custom Parts is not seeded here; its single part, mybrick.dat, comes from the files
            // PaletteScene copies in.
            Assert.Contains("Custom Parts", names);
            Assert.Equal("box4v.dat", database.Recent.AllBucketItemList.Single().ModelFileName);
            Assert.Equal("mybrick.dat", database.CustomParts.AllBucketItemList.Single().ModelFileName);
            Assert.Equal(3, database.MyCollection.AllBucketItemList.Single().qty);

            // The lookup ignores case: "castle bits" finds the palette named "Castle Bits".
            var castleBits = database.GetPalette("castle bits");
            Assert.True(castleBits.IsHavingColoredBricks);
            Assert.Equal(2, castleBits.AllBucketItemList.Single().qty);

            // The main palette lists the catalogue less the hidden part.
            var main = database.GetPalette("Main");
            Assert.Equal("Box 4 x 4", main.AllBucketItemList.Single(i => i.ModelFileName == "box4.dat").Description);
            // Only box4.dat and 3003.dat remain, in this order, once the hidden box4v.dat is
            // removed.
            Assert.Equal(new[] { "box4.dat", "3003.dat" }, main.Categories.SelectMany(c => c.AllBucketItemList).Select(i => i.ModelFileName));
        }

        [Fact]
        public void PaletteIsCreatedRenamedWrittenAndReadBack()
        {
            var container = PaletteScene.Load(out var root);
            var database = container.Resolve<PaletteDataBase>();
            var palette = database.createNewPalette("My Bricks");
            palette.AddItem(new BucketItem { ModelFileName = "box4.dat", ColorCode = 14, qty = 3 });
            database.writeFolderToLocal();

            // Renaming must delete the old file and keep the same palette object under the new
            // name.
            database.RenamePalette(palette, "Castle Wall");
            var folder = Path.Combine(root, "data", "Palettes", "Folders");
            Assert.False(File.Exists(Path.Combine(folder, "My Bricks")));
            Assert.Same(palette, database.GetPalette("castle wall"));

            var bucket = container.Resolve<Bucket_Factory>().Create();
            bucket.loadFromLocal(Path.Combine(folder, "Castle Wall"), true);
            var item = bucket.AllBucketItemList.Single();
            // The description comes back as "Box 4 x 4" even though the item was added without
            // one.
            Assert.Equal(("box4.dat", 14, 3, "Box 4 x 4"), (item.ModelFileName, item.ColorCode, item.qty, item.Description));
            Assert.True(bucket.IsHavingColoredBricks);
        }

        [Fact]
        public void ADeletedPaletteWhoseNameHasAColonLeavesNoFile()
        {
            var database = PaletteScene.Load(out var root).Resolve<PaletteDataBase>();
            var palette = database.createNewPalette("Cars: red");
            palette.AddItem(new BucketItem { ModelFileName = "box4.dat", ColorCode = 14 });
            database.writeFolderToLocal();
            // The colon in "Cars: red" is written as an underscore in the file name.
            var file = Path.Combine(root, "data", "Palettes", "Folders", "Cars_ red");
            Assert.True(File.Exists(file));

            database.removePalette(palette);

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void PartIsHiddenFromTheMainPaletteAndShownAgain()
        {
            var database = PaletteScene.Load(out var root).Resolve<PaletteDataBase>();
            var main = database.GetPalette("Main");
            var box = main.AllBucketItemList.Single(i => i.ModelFileName == "box4.dat");

            // Hiding updates the main palette's categories at once, before anything is written.
            database.HidePartFromMasterPalette(box);
            Assert.DoesNotContain(main.Categories.SelectMany(c => c.AllBucketItemList), i => i.ModelFileName == "box4.dat");
            database.writeFolderToLocal();
            Assert.Contains("box4.dat", File.ReadAllText(Path.Combine(root, "data", "Palettes", "Hidden Parts")));

            database.RemovePartFromHiddenPalette(database.HiddenParts.AllBucketItemList.Single());
            Assert.Contains(main.Categories.SelectMany(c => c.AllBucketItemList), i => i.ModelFileName == "box4.dat");
        }

        [Fact]
        public void AHiddenCategoryShownAgainAtOnceReachesTheMainPalettesViews()
        {
            var database = PaletteScene.Load(out _).Resolve<PaletteDataBase>();
            var main = database.GetPalette("Main");
            database.HidePartFromMasterPalette(main.AllBucketItemList.Single(i => i.ModelFileName == "box4.dat"));
            var changes = 0;
            main.onCategoryChanged += () => changes++;

            // This overload removes a whole hidden category; the main palette must raise
            // onCategoryChanged exactly once for it.
            database.RemovePartFromHiddenPalette(database.HiddenParts, database.HiddenParts.Categories.Single());

            Assert.Equal(1, changes);
            Assert.Contains(main.Categories.SelectMany(c => c.AllBucketItemList), i => i.ModelFileName == "box4.dat");
        }

        [Fact]
        public void PaletteFileWithAnUnreadableLineIsNotWrittenBack()
        {
            // The second line's middle field, "red", is not a number, so the file fails to load.
            const string recent = "box4.dat\t4\nbox4v.dat\tred\n";
            var database = PaletteScene.Load(out var root, r => PaletteScene.Write(r, "data/Palettes/Recent", recent)).Resolve<PaletteDataBase>();
            database.Recent.AddItem(new BucketItem { ModelFileName = "3003.dat", ColorCode = 1 });

            database.writeFolderToLocal();

            // Because the palette never loaded, writing leaves the file byte for byte as it was,
            // despite the added item.
            Assert.False(database.Recent.RootBucket.IsLoaded);
            Assert.Equal(recent, File.ReadAllText(Path.Combine(root, "data", "Palettes", "Recent")));
        }

        [Fact]
        public void PaletteNameThatIsTakenIsRefused()
        {
            var database = PaletteScene.Load(out _).Resolve<PaletteDataBase>();

            // Name checks ignore case; createNewPalette returns null for a taken name and adds no
            // palette.
            Assert.False(database.IsNewPaletteName("main"));
            Assert.Null(database.createNewPalette("MAIN"));
            Assert.Single(database.Palettes, p => p.Name.ToLower() == "main");
        }
    }
}
