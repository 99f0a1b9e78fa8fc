/*
 * Checks the design-programme window. Instantiate opens at most one window, and DontShowAgain
 * saves the preference and checks its box. StartMyBuild then closes the window, clears the UI
 * event filter and opens an empty model.
 */
using System.IO;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class ADPWindowTests
    {
        private static void Click(Component window, string path)
        {
            UICamera.Notify(window.transform.Find(path).gameObject, "OnClick", null);
        }

        [Fact]
        public void DesignProgrammeWindowKeepsDontShowAgainAndStartMyBuildOpensANewModel()
        {
            var container = EditorScene.Load(out _);
            Assert.Null(container.Resolve<BLStudio>().LoadedFile);
            // The contest update made the contest palettes' folder.
            Directory.CreateDirectory(StudioPathInfoManager.ContestPaletteDirectory);
            var window = ADPWindow.Instantiate();
            // A second Instantiate while one window is open returns null.
            Assert.Null(ADPWindow.Instantiate());
            PlayerLoopStandIn.RunFrame();

            Click(window, "Panel/DontShowAgain");
            Assert.True(global::Preferences.Instance.ContestConfig.DontShowADPDialog);
            Assert.True(window.m_Button_DontShowAgain.IsChecked);
            Click(window, "Panel/StartMyBuild");
            PlayerLoopStandIn.RunFrame();

            // Unity's == is true for a destroyed object, so this checks that the window was
            // destroyed.
            Assert.True(window == null);
            Assert.Empty(UICamera.filterEventNotifyByTag);
            Assert.Equal(0, container.Resolve<BLStudio>().LoadedFile.ActiveModel.TotalBricks);
        }
    }
}
