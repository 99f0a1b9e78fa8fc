using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Tests.BFF;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The set details tab, made through its factories from the container the start builds, against the stand-in backend.
    /// </summary>
    public class HomeScreenLEGOSetDetailsTabTests
    {
        private static (HomeScreenLEGOSetDetailsTabViewComponent, IHomeScreenLEGOSetDetailsTabController) SetDetails(DiContainer container)
        {
            var view = container.Resolve<HomeScreenLEGOSetDetailsTabViewComponent.Factory>().Create(HomeScreenTabsTests.TabElement("HomeScreen_LEGOSetDetailsTab"));
            var controller = container.Resolve<IHomeScreenLEGOSetDetailsTabController.Factory>()
                .Create(new HomeScreenTabsTests.Navigation(), view, HomeScreenTabsTests.TextureCache(container));
            controller.Activate();
            var set = new LEGOSetQueryResultItem { SetNumber = "6000-1", SetName = "Guarded Inn", ReleaseYear = 1978 };
            HostScene.RunFramesUntilDone(controller.LoadLEGOSetDetailsAsync(set));
            return (view, controller);
        }

        private static void WaitFor(Func<bool> condition)
        {
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(condition));
        }

        [Fact]
        public void SetDetailsShowTheFieldsImagesInstructionsAndParts()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var opened = new List<string>();
            UnityEngine.Application.OpenURLHandler = opened.Add;
            // The image address comes with the links the service fetches from the backend at start.
            WaitFor(() => container.Resolve<IExternalLinksService>().TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out var url) && url.Contains("127.0.0.1"));
            var (view, _) = SetDetails(container);
            WaitFor(() => view.InstructionLinkList.Count == 1);
            WaitFor(() => view.Data.WeightInGrams > 0);
            // The three slides are shown empty first, then filled as the images arrive.
            WaitFor(() => view.ModelImageSlideShow.Slides is { Length: 3 } slides && slides.All(s => s.Texture != null));

            UI.DialogTests.Click(view.InstructionLinkList[0].RootElement);

            Assert.Equal("Guarded Inn", view.ModelNameLabel.text);
            Assert.Equal("6000-1", view.Data.SetNumber);
            Assert.Equal(32, view.Data.PartCount);
            Assert.Equal(6, view.PartList.ItemCount);
            Assert.Equal(6, view.Data.TotalLotCount);
            Assert.True(view.Data.EnableImport);
            Assert.Single(opened, u => u.EndsWith("files/instructions/6000.pdf"));
        }

        [Fact]
        public void BothImportButtonsStartTheImport()
        {
            using var backend = BackendStandIn.Start();
            // The import methods are the build-mode scene's, where the program opens the home screen.
            var container = Studio.Tests.Editor.EditorScene.Load(out _);
            var panel = container.Resolve<IViewRootFactory>().Panel;
            var (view, _) = SetDetails(container);

            foreach (var button in new[] { view.ImportAsPartsButton, view.ImportAsPaletteButton })
            {
                UI.DialogTests.Click(button);
                // No part of the set has an LDraw number in the test library, so the import asks about each first.
                WaitFor(() => panel.Q<Button>("ReplaceButton") != null);
                UI.DialogTests.Click(panel.Q<Button>("CancelButton"));
                WaitFor(() => panel.Q<Button>("ReplaceButton") == null);
            }
        }
    }
}
