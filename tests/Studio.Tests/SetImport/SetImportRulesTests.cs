/*
 * Checks how an inventory is turned into rows for set import and what the palette import and the
 * success dialog do with the result. Entry builds nested inventory entries, and Enumerate puts
 * them under a root item and enumerates it under the given part-out options. FlattenInventory then
 * merges and filters rows. The import method and the dialog are resolved from a loaded scene
 * container and driven by running frames. Each test loads its own scene; the static PartOutAll
 * options are the only thing the tests share.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.Tests.Editor;
using Studio.Tests.Startup;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.SetImport
{
    public class SetImportRulesTests
    {
        /// <summary>
        /// Parts out sets and minifigs, keeps missing parts, drops sprues, and includes stickers,
        /// sticker variants and extras. Tests assign it to a local and change single fields, and
        /// the sticker test still expects PartOutAll to include stickers after its local is
        /// changed.
        /// </summary>
        private static readonly LEGOSetPartOutOptions PartOutAll = new LEGOSetPartOutOptions
        {
            SetHandling = LEGOSetPartOutHandling.PartOut, MinifigHandling = LEGOSetPartOutHandling.PartOut,
            MissingPartsHandling = LEGOSetPartOutHandling.Include, SpruePartHandling = LEGOSetPartOutHandling.Exclude,
            IncludeStickers = true, IncludeStickerVariants = true, IncludeExtraParts = true
        };

        /// <summary>
        /// The item number also serves as the item name. Colour and extra quantity default to 0,
        /// and any further entries become the item's sub-items.
        /// </summary>
        private static InventoryEntry Entry(string number, ItemType type, int quantity, int color = 0, int extra = 0, params InventoryEntry[] sub) =>
            new InventoryEntry { Item = new InventoryEntryVariant { Item = new InventoryItem { ItemNumber = number, ItemName = number, ItemType = type, SubItems = sub.ToList() }, Quantity = quantity, ColorId = color, ExtraQuantity = extra } };

        /// <summary>
        /// The root item has no number of its own. Each call loads the first scene again to get the
        /// part info service, and ToList runs the whole enumeration before returning.
        /// </summary>
        private static List<LEGOSetEnumerationResult> Enumerate(LEGOSetPartOutOptions options, params InventoryEntry[] entries) =>
            new InventoryItem { SubItems = entries.ToList() }.EnumerateInventory(options, HostScene.LoadFirstScene(out _).Resolve<IPartInfoService>()).ToList();

        [Fact]
        public void APartedOutSubSetMultipliesQuantitiesAndPassesOnItsColourWhileExtrasAreAddedOnce()
        {
            // Worked numbers: the sub-set has quantity 2 and colour 5. Part 3001 has quantity 3,
            // colour 0 and extra 1, so it gets 2×3+1 = 7 and takes colour 5 from the set. Part
            // 3003 has quantity 1 and colour 7, so it gets 2×1 = 2 and keeps colour 7.
            var parts = Enumerate(PartOutAll, Entry("sub-1", ItemType.Set, 2, 5, 0, Entry("3001", ItemType.Part, 3, 0, 1), Entry("3003", ItemType.Part, 1, 7)));

            // No row is expected for the set itself, only its two parts in input order; the extra
            // is counted once and is not multiplied.
            Assert.Equal(new[] { ("3001", 7, 5), ("3003", 2, 7) }, parts.Select(r => (r.Item.Item.ItemNumber, r.TotalQuantity, r.FinalColorId)));
        }

        [Fact]
        public void StickerVariantsComeFirstAndStickersAreDroppedWhenNotWanted()
        {
            var entry = Entry("3001", ItemType.Part, 1, 1);
            // The variant hangs off the part entry rather than being a sibling entry, so it is
            // enumerated together with its part.
            entry.StickerVariants = new List<InventoryEntryVariant> { Entry("123stk01", ItemType.Part, 1, 1).Item };
            var options = PartOutAll;
            options.IncludeStickers = false;

            var all = Enumerate(PartOutAll, entry);
            // With stickers on, the variant row comes before the part it belongs to.
            Assert.Equal(new[] { "123stk01", "3001" }, all.Select(r => r.Item.Item.ItemNumber));
            Assert.True(all[0].IsSticker);
            // Turning IncludeStickers off removes the variant row and leaves the part.
            Assert.Equal(new[] { "3001" }, Enumerate(options, entry).Select(r => r.Item.Item.ItemNumber));
        }

        [Fact]
        public void SpruesFollowTheirOptionAndAMinifigWithoutPartsStaysOneRow()
        {
            // The sprue is dropped under SpruePartHandling Exclude. The minifig has no sub-items,
            // so parting it out still leaves its own single row.
            var parts = Enumerate(PartOutAll, Entry("x1Sprue", ItemType.Part, 1, 1), Entry("fig01", ItemType.Minifig, 2));

            Assert.Equal("fig01", Assert.Single(parts).Item.Item.ItemNumber);
        }

        [Fact]
        public void FlatteningMergesEqualPartsAndExcludesUnmappedOnesWhenAsked()
        {
            var container = HostScene.LoadFirstScene(out _);
            var inventory = new InventoryItem { SubItems = new List<InventoryEntry> { Entry("nosuch", ItemType.Minifig, 1, 1), Entry("nosuch", ItemType.Minifig, 2, 1), Entry("nosuch2", ItemType.Part, 1, 1) } };
            var options = PartOutAll;
            // Minifigs are kept whole here, and missing parts are excluded.
            options.MinifigHandling = LEGOSetPartOutHandling.Include;
            options.MissingPartsHandling = LEGOSetPartOutHandling.Exclude;

            // Both nosuch minifig entries share colour 1 and merge into one row, while the
            // unmapped part nosuch2 is dropped by MissingPartsHandling Exclude.
            var row = Assert.Single(container.Resolve<ILEGOSetInfoService>().FlattenInventory(inventory, options));

            // Worked merge: quantities 1 and 2 give 3. The kept minifig has no LDraw mapping, so
            // its LDraw number stays null.
            Assert.Equal(("nosuch", 3), (row.BLItemNumber, row.Quantity));
            Assert.Null(row.LDrawItemNumber);
        }

        [Fact]
        public void ASetImportedAsPaletteGetsAFreeNameAndBecomesTheDefault()
        {
            var container = EditorScene.Load(out _);
            var method = container.Resolve<List<ILEGOSetImportMethod>>().OfType<LEGOSetImportMethodPalette>().Single();
            var info = new LEGOSetQueryResultItem { SetNumber = "6000-1", SetName = "House" };
            var parts = new[] { new LEGOSetPartInfo { BLItemNumber = "bx4", LDrawItemNumber = "box4.dat", LDrawColorID = 4, Quantity = 2 } };

            // The same set is imported twice, and each import is run frame by frame until it
            // completes.
            HostScene.RunFramesUntilDone(method.ImportSetAsync(info, parts, null, CancellationToken.None, null));
            HostScene.RunFramesUntilDone(method.ImportSetAsync(info, parts, null, CancellationToken.None, null));

            // The first import takes the name made of set number and set name, so that name is no
            // longer new.
            Assert.False(container.Resolve<PaletteDataBase>().IsNewPaletteName("6000-1 House"));
            // The second import finds that name taken and appends an underscore, and the latest
            // import becomes the default palette.
            Assert.Equal("6000-1 House_", container.Resolve<global::Preferences>().BLStudioConfig.DefaultPalette);
        }

        [Fact]
        public void TheSuccessDialogShowsTheSetsInstructionLinksWithCoversAndOpensThem()
        {
            // The using declaration disposes the backend when the test ends.
            using var backend = BFF.BackendStandIn.Start();
            var container = EditorScene.Load(out _);
            var panel = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            var opened = new List<string>();
            // Opened URLs are collected into the list instead of going elsewhere, which lets the
            // assertion read them.
            UnityEngine.Application.OpenURLHandler = opened.Add;

            container.Resolve<ILEGOSetImportSuccessController.Factory>().Create("6000-1");
            VisualElement link = null;
            // The lambda stores the first link element while waiting for its background texture,
            // so the click below only happens once the cover is shown.
            EditorScene.RunFramesUntil(() => (link = panel.Q("InstructionListContainer")?.Children().FirstOrDefault())?.style.backgroundImage.value.texture != null);
            StartupScene.Click(link);

            // Exactly one URL is opened. Its file name is the set number without the "-1" suffix.
            Assert.EndsWith("files/instructions/6000.pdf", Assert.Single(opened));
        }
    }
}
