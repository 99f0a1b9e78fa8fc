using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.DataModel.BackendData;
using Studio.Tests.BFF;
using Studio.Tests.Palettes;
using Xunit;

namespace Studio.Tests.Services
{
    /// <summary>
    /// The meta info manager's guard on price requests: one part is asked for at most once in 30 seconds.
    /// </summary>
    public class APICallSurgeGuardTests
    {
        [Fact]
        public void APartsPriceIsNotAskedForAgainWithinThirtySeconds()
        {
            using var backend = BackendStandIn.Start();
            // Parts 3001 (colour 1) and 3003 (colour 5) known from the local cache, without prices.
            BrickMetaInfo Meta(int color) => new BrickMetaInfo { Weight = 1, AvailableColors = new[] { new BrickColorInfo { ColorId = color } }, LastUpdatedTime = DateTime.Now };
            var container = PaletteScene.Load(out _, root =>
            {
                PaletteScene.Write(root, "app/data/StudioPartDefinition.txt", "StudioItemNo\tBaseStudioItemNo\tLDrawItemNo\tBLItemNo\tDescription\n"
                    + "1\t1\t3001.dat\t3001\tBrick 2 x 4\n2\t2\t3003.dat\t3003\tBrick 2 x 2\n");
                PaletteScene.Write(root, "cache/AppData/BLBrickMetaInfoV2/BLBrickMetaInfo.dat",
                    JsonConvert.SerializeObject(new Dictionary<string, BrickMetaInfo> { ["3001"] = Meta(1), ["3003"] = Meta(5) }));
            });
            var config = container.Resolve<global::Preferences>().BLStudioConfig;
            config.DefaultCurrency = new CurrencyInfo { name = "Euro", code = "EUR", exRate = 1f };
            var manager = container.Resolve<BLBrickMetaInfoManager>();
            HostScene.RunFramesUntilDone(manager.LoadAllMetaInfoAsync());
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => manager.GetBLBrickPriceInfo("3001", 1) != null));

            // In another currency both prices count as missing; only the part not asked for yet is asked for.
            config.DefaultCurrency = new CurrencyInfo { name = "Pound", code = "GBP", exRate = 1f };
            Assert.Null(manager.GetBLBrickPriceInfo("3001", 1));
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => manager.GetBLBrickPriceInfo("3003", 5) != null));

            Assert.Null(manager.GetBLBrickPriceInfo("3001", 1));
        }
    }
}
