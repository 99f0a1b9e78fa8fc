/*
 * Opens the test house in the build-mode scene, with bx4's prices cached, and asks
 * ICheapestColorBrickService about each brick's colour. LoadBuildModeWithPricedBox loads the meta
 * info in the first scene and then switches to scene 1, whose container it returns. OpenHouse
 * opens house.ldr through BLStudio and runs frames until the parts and their physical info are
 * loaded. ChangeBricksToCheapestColor rewrites the parts' ColorCode, while
 * GetCheapestColorForBricks returns a mapping whose values are colour codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Script.Services;
using Studio.DataModel.BackendData;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Studio.Tests.Palettes
{
    /// <summary>
    /// The cheapest colour of the test house's bricks (box4.dat, BL bx4), priced in the local cache:
    /// BL colour 5 (red) at 0.30, 11 (black) at 0.10 and 7 (blue) with no price.
    /// </summary>
    public class CheapestColorTests
    {
        private static DiContainer LoadBuildModeWithPricedBox(out string root)
        {
            var colors = new[]
            {
                new BrickColorInfo { ColorId = 5, PriceInfo = new BrickPriceInfo { Currency = "USD", Price = 0.3, LastUpdatedTime = DateTime.Now } },
                new BrickColorInfo { ColorId = 11, PriceInfo = new BrickPriceInfo { Currency = "USD", Price = 0.1, LastUpdatedTime = DateTime.Now } },
                new BrickColorInfo { ColorId = 7 }
            };
            var meta = new BrickMetaInfo { Weight = 1, AvailableColors = colors, LastUpdatedTime = DateTime.Now };
            // The start loads the meta info in the first scene; the build-mode scene uses it.
            var first = PaletteScene.Load(out root, r => PaletteScene.Write(r, "cache/AppData/BLBrickMetaInfoV2/BLBrickMetaInfo.dat",
                JsonConvert.SerializeObject(new Dictionary<string, BrickMetaInfo> { ["bx4"] = meta })));
            HostScene.RunFramesUntilDone(first.Resolve<BLBrickMetaInfoManager>().LoadAllMetaInfoAsync());
            SceneManager.LoadScene(1);
            UnityEngine.PlayerLoopStandIn.RunFrame();
            return UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
        }

        private static List<LDrawPart> OpenHouse(DiContainer container, string root)
        {
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            var model = studio.LoadedFile.ActiveModel;
            // Frames must run for the parts' models and physics to arrive before the service reads
            // them.
            HostScene.RunFramesUntilDone(Cysharp.Threading.Tasks.UniTask.WaitUntil(() => model.IsFullyLoadedWithPhysicalInfo));
            return model.SubLDrawPartsList;
        }

        [Fact]
        public void BricksTakeTheirCheapestPricedColour()
        {
            var container = LoadBuildModeWithPricedBox(out var root);
            var parts = OpenHouse(container, root);

            container.Resolve<ICheapestColorBrickService>().ChangeBricksToCheapestColor(parts);

            // The house's parts start as codes 4, 1 and 2, and all three become code 0, the colour
            // priced at 0.10. Blue has no price, so it is passed over.
            Assert.Equal(new[] { 0, 0, 0 }, parts.Select(p => p.ColorCode));
        }

        [Fact]
        public void BrickWithoutPricesTakesItsFirstListedColour()
        {
            var container = LoadBuildModeWithPricedBox(out var root);
            var parts = OpenHouse(container, root);
            // The service reads these same meta info objects, so clearing PriceInfo here takes
            // away every price it sees.
            foreach (var color in container.Resolve<BLBrickMetaInfoManager>().GetMetaInfo("bx4").AvailableColors)
            {
                color.PriceInfo = null;
            }

            var cheapest = container.Resolve<ICheapestColorBrickService>().GetCheapestColorForBricks(parts);

            // With no prices, the first listed colour, BL 5, is taken, giving code 4 for every
            // brick.
            Assert.Equal(new[] { 4, 4, 4 }, cheapest.Values);
        }
    }
}
