/*
 * Checks that clicking the automatic flip-symbol checkbox on the general instruction preference
 * page changes the preference and the checkbox at once. Invoking the window's cancel delegate
 * restores the earlier value, and destroying the page leaves PreferencesWindow.onCancel null.
 */
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class InsPreferenceGeneralTests
    {
        [Fact]
        public void FlipSymbolOptionIsSetAtOnceAndRestoredOnCancel()
        {
            var preferences = HostScene.LoadFirstScene(out _).Resolve<global::Preferences>();
            var before = preferences.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;
            var page = new GameObject("General").AddComponent<Ins_Preference_General>();
            page.autoFlipSymbol_CheckBox = new GameObject("AutoFlipSymbol").AddComponent<SBButton>();
            // Lets the new components run one frame before the click is sent.
            PlayerLoopStandIn.RunFrame();

            UICamera.Notify(page.autoFlipSymbol_CheckBox.gameObject, "OnClick", null);
            Assert.Equal(!before, preferences.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation);
            Assert.Equal(!before, page.autoFlipSymbol_CheckBox.IsChecked);

            // onCancel is invoked directly as a delegate, just as the window would call it.
            PreferencesWindow.onCancel();
            Assert.Equal(before, preferences.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation);
            Object.DestroyImmediate(page.gameObject);
            // Once the page is destroyed, it no longer leaves a cancel handler on the window.
            Assert.Null(PreferencesWindow.onCancel);
        }
    }
}
