/*
 * Checks that the official-parts updater, pointed at the local backend by a seeded config file,
 * asks for confirmation in a dialog, installs two parts, records an update time, and asks nothing
 * on a second run. It also checks that the red-data and new-parts palettes load from seeded files
 * and reload after a change. Both tests build their palette database in a sub-container whose
 * feature flags turn on every optional feature, so the optional palettes exist whatever flags the
 * scene started with.
 */
using System;
using System.Linq;
using PartnerTool.OfficialBricks;
using Script.FeatureManagement;
using Studio.DataModel.Info;
using Studio.Tests.BFF;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.Palettes
{
    /// <summary>
    /// The official bricks from the partner tool's stand-in, and the palettes the feature flags add.
    /// </summary>
    public class OfficialBricksTests
    {
        /// <summary>
        /// A palette database like the start's, with every optional palette's flag on.
        /// </summary>
        private static PaletteDataBase DatabaseWithEveryPalette(DiContainer container, string root)
        {
            // The sub-container lets this flag binding override the scene's own binding without
            // changing what the main container resolves.
            var sub = container.CreateSubContainer();
            // Every OptionalFeature value is passed, so each optional palette's flag is on.
            sub.Bind<IFeatureFlags>().FromInstance(new FeatureFlags((OptionalFeature[])Enum.GetValues(typeof(OptionalFeature))));
            // Both string arguments go to PaletteDataBase's constructor and point at a "none" path
            // under the test root, which nothing here writes.
            return sub.Instantiate<PaletteDataBase>(System.IO.Path.Combine(root, "none"), System.IO.Path.Combine(root, "none"));
        }

        [Fact]
        public void OfficialBricksAreUpdatedOnceAndLoadIntoThePalette()
        {
            using var backend = BackendStandIn.Start();
            // The config file is seeded before the scene loads, so the updater starts with this
            // endpoint and key.
            var container = PaletteScene.Load(out var root, r => PaletteScene.Write(r, "cache/AppData/partner-tool-config.json",
                $"{{ \"Endpoint\": \"http://127.0.0.1:{BackendStandIn.Port}/api/partner-tool/\", \"ApiKey\": \"partner-test-key\" }}"));
            var panel = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            var updater = container.Resolve<IOfficialPartsUpdater>();

            // Returns null when no dialog titled "Official parts update" is open; the second run
            // below relies on that null.
            Button Confirm() => panel.Query<VisualElement>("ConfirmationDialog").ToList()
                .FirstOrDefault(d => d.Q<Label>("TitleLabel").text == "Official parts update")?.Q<Button>("ConfirmButton");

            // The update is started but not awaited, because it stops at the confirmation dialog
            // until the click below.
            var update = updater.UpdateBricksAsync(null);
            HostScene.RunFramesUntilDone(Cysharp.Threading.Tasks.UniTask.WaitUntil(() => Confirm() != null));
            // A pooled ClickEvent sent to the button acts as the user's click; the using block
            // returns the event to the pool.
            using (var click = ClickEvent.GetPooled())
            {
                var confirm = Confirm();
                click.target = confirm;
                confirm.SendEvent(click);
            }
            HostScene.RunFramesUntilDone(update);

            // Sorting makes the check independent of the order in which the service lists the
            // installed parts.
            Assert.Equal(new[] { "VX0003001.dat", "VX0003003.dat" }, container.Resolve<IOfficialPartsService>().GetPartsNameList().OrderBy(n => n));
            Assert.NotEqual(DateTime.MinValue, container.Resolve<IOfficialPartsVersionChecker>().GetLastUpdateTimeUtc());

            // The installed version is current, so a second check asks nothing.
            HostScene.RunFramesUntilDone(updater.UpdateBricksAsync(null));
            // With the installed version current, no dialog appears at all.
            Assert.Null(Confirm());

            var database = DatabaseWithEveryPalette(container, root);
            // With the flags on, the official parts palette is the master palette itself, the same
            // object.
            Assert.Same(database.OfficialParts, database.MasterPalette);
            Assert.Contains(database.OfficialParts.AllBucketItemList, i => i.ModelFileName == "VX0003001.dat" && i.Description == "Brick 2 x 4");
        }

        [Fact]
        public void RedDataAndNewPartsPalettesLoadFromTheirFilesAndRedDataLoadsAgain()
        {
            var container = PaletteScene.Load(out var root, r =>
            {
                // The file's first line, "0 Red Data Brick", becomes the part's description.
                PaletteScene.Write(r, "app/ldraw/RedDataParts/parts/rd001.dat", "0 Red Data Brick\n0 Name: rd001.dat\n");
                PaletteScene.Write(r, "data/NewParts/Updates/2/newparts.txt", "newbox.dat\t16\n");
            });

            var database = DatabaseWithEveryPalette(container, root);

            Assert.Equal("Red Data Brick", database.RedDataParts.AllBucketItemList.Single().Description);
            Assert.Equal("newbox.dat", database.NewParts.AllBucketItemList.Single().ModelFileName);
            Assert.Contains(database.NewParts, database.Palettes);

            // Loaded again with changed contents, the palette's categories show them.
            PaletteScene.Write(root, "app/ldraw/RedDataParts/parts/rd001.dat", "0 Red Data Plate\n0 Name: rd001.dat\n");
            // Reloading reads the rewritten file again, and the new description must reach the
            // palette's categories, not only its flat list.
            database.LoadRedDataPartsPalette();
            Assert.Equal("Red Data Plate", database.RedDataParts.Categories.SelectMany(c => c.AllBucketItemList).Single().Description);
        }
    }
}
