/*
 * Tests BLBrickMetaInfoManager, which holds each part's weight and its per-colour prices.
 * PaletteScene.Load takes a callback that writes files into the new root before the scene starts.
 * LoadWithCachedPart uses it to place one entry both in the combined BLBrickMetaInfo.dat and in a
 * per-item file. HostScene.RunFramesUntilDone runs frames until a task completes, and so drives
 * the asynchronous loading. The tests cover fetching from the backend started with
 * BackendStandIn.Start, case-insensitive lookup, the same manager in the build scene, a currency
 * mismatch and unknown parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.DataModel.BackendData;
using Studio.Tests.BFF;
using Xunit;
using Zenject;

namespace Studio.Tests.Palettes
{
    /// <summary>
    /// Part details and prices through the meta info manager the start binds.
    /// </summary>
    public class BrickMetaInfoTests
    {
        /// <summary>
        /// A tab-separated header; each row gives the studio item, base item, LDraw file, BL item
        /// and description in that order.
        /// </summary>
        private const string CatalogueHeader = "StudioItemNo\tBaseStudioItemNo\tLDrawItemNo\tBLItemNo\tDescription\n";

        /// <summary>
        /// Part 973pb001 in the local cache: weight 0.5, colour 5 at 0.2 USD.
        /// </summary>
        private static DiContainer LoadWithCachedPart()
        {
            var colors = new[] { new BrickColorInfo { ColorId = 5, PriceInfo = new BrickPriceInfo { Currency = "USD", Price = 0.2, LastUpdatedTime = DateTime.Now } } };
            var meta = new BrickMetaInfo { Weight = 0.5, AvailableColors = colors, LastUpdatedTime = DateTime.Now };
            return PaletteScene.Load(out _, root =>
            {
                PaletteScene.Write(root, "cache/AppData/BLBrickMetaInfoV2/BLBrickMetaInfo.dat", JsonConvert.SerializeObject(new Dictionary<string, BrickMetaInfo> { ["973pb001"] = meta }));
                PaletteScene.Write(root, "cache/AppData/BLBrickMetaInfoV2/973pb001", JsonConvert.SerializeObject(meta));
            });
        }

        [Fact]
        public void MissingMetaInfoIsFetchedInBatchesAndPricedInTheChosenCurrency()
        {
            using var backend = BackendStandIn.Start();
            // Two catalogue parts with nothing cached, so the meta info of both must come from the
            // backend.
            var container = PaletteScene.Load(out _, root => PaletteScene.Write(root, "app/data/StudioPartDefinition.txt",
                CatalogueHeader + "1\t1\t3001.dat\t3001\tBrick 2 x 4\n2\t2\t3003.dat\t3003\tBrick 2 x 2\n"));
            container.Resolve<global::Preferences>().BLStudioConfig.DefaultCurrency = new CurrencyInfo { name = "Euro", code = "EUR", exRate = 1f };
            var manager = container.Resolve<BLBrickMetaInfoManager>();

            HostScene.RunFramesUntilDone(manager.LoadAllMetaInfoAsync());
            // loaded counts both parts; the second out value is ignored.
            Assert.True(manager.AllMetaInfoAreLoaded(out var loaded, out _));
            Assert.Equal(2, loaded);
            Assert.Equal(new[] { 1, 5, 11 }, manager.GetMetaInfo("3001").AvailableColors.Select(c => c.ColorId));

            BrickPriceInfo price = null;
            // The price is not ready at once: frames run until GetBLBrickPriceInfo returns a
            // value, which is kept in price.
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => (price = manager.GetBLBrickPriceInfo("3001", 1)) != null));
            Assert.Equal(("EUR", 0.11), (price.Currency, price.Price));
        }

        [Fact]
        public void CachedMetaInfoIsFoundWhateverTheCaseOfTheItemNumber()
        {
            var manager = LoadWithCachedPart().Resolve<BLBrickMetaInfoManager>();
            HostScene.RunFramesUntilDone(manager.LoadAllMetaInfoAsync());

            // Cached under the lower-case 973pb001 and found under upper case.
            Assert.True(manager.IsBrickMetaInfoLoaded("973PB001"));
            Assert.Equal(0.5, manager.GetWeight("973PB001"));
            Assert.Equal(0.2, manager.GetBLBrickPriceInfo("973PB001", 5).Price);
        }

        [Fact]
        public void MetaInfoTheFirstSceneLoadsIsTheBuildScenes()
        {
            var manager = LoadWithCachedPart().Resolve<BLBrickMetaInfoManager>();
            HostScene.RunFramesUntilDone(manager.LoadAllMetaInfoAsync());

            // Loading scene 1 and running one frame builds that scene's SceneContext.
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            UnityEngine.PlayerLoopStandIn.RunFrame();

            var buildScene = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            // The build scene resolves the manager that the first scene loaded, and the static
            // Instance is that same object, so the loaded data carries over.
            Assert.Same(manager, buildScene.Resolve<Studio.Application.Services.IBrickMetaInfoService>());
            Assert.Same(manager, BLBrickMetaInfoManager.Instance);
            Assert.Equal(0.5, manager.GetWeight("973pb001"));
        }

        [Fact]
        public void PriceInAnotherCurrencyCountsAsMissing()
        {
            var container = LoadWithCachedPart();
            // The cached price is in USD, so with EUR chosen the lookup returns null rather than a
            // converted price.
            container.Resolve<global::Preferences>().BLStudioConfig.DefaultCurrency = new CurrencyInfo { name = "Euro", code = "EUR", exRate = 1f };
            var manager = container.Resolve<BLBrickMetaInfoManager>();
            HostScene.RunFramesUntilDone(manager.LoadAllMetaInfoAsync());

            Assert.Null(manager.GetBLBrickPriceInfo("973pb001", 5));
        }

        [Fact]
        public void PartWithoutMetaInfoHasNoPriceAndNoWeight()
        {
            // LoadAllMetaInfoAsync is not run here; an unknown part gives null info, a null price
            // and a weight of 0.
            var manager = LoadWithCachedPart().Resolve<BLBrickMetaInfoManager>();

            Assert.Null(manager.GetMetaInfo("no-such-part"));
            Assert.Null(manager.GetBLBrickPriceInfo("no-such-part", 5));
            Assert.Equal(0, manager.GetWeight("no-such-part"));
        }
    }
}
