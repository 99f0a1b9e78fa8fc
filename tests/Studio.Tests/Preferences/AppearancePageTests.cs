/*
 * Tests drive the preferences window's appearance page through its widgets in the build-mode
 * scene. OpenPage opens the window by its menu command and clicks the Appearance tab, running a
 * frame after each step. Checkbox clicks are staged and reach the stored preferences only on OK,
 * which also sends an analytics report. The background colour, by contrast, is previewed live
 * while it is picked, and it is rolled back together with staged changes when the window closes
 * with Don't Save.
 */
using System.Linq;
using Script.PriviNex.Analytics;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Preferences
{
    public class AppearancePageTests
    {
        /// <summary>
        /// The build-mode scene with the preferences window opened by its menu command, on the appearance page.
        /// </summary>
        private static Transform OpenPage(out PreferencesWindow window)
        {
            EditorScene.Load(out _);
            MenuHandler.Current.HandlePreferences();
            PlayerLoopStandIn.RunFrame();
            window = PreferencesWindow.Current;
            // The tab click is sent as an OnClick message through UICamera.Notify, which is also
            // how the tests click widgets later.
            UICamera.Notify(window.transform.Find("Contents/TabBar/Appearance").gameObject, "OnClick", null);
            PlayerLoopStandIn.RunFrame();
            return window.transform.Find("Contents/AppearanceContent");
        }

        [Fact]
        public void SettingsAreStoredOnOkAndReported()
        {
            var page = OpenPage(out var window);
            var appearance = global::Preferences.Instance.Appearance;
            var outline = appearance.OutlineEdge.Value;
            var origin = appearance.ShowOriginIndicator.Value;

            UICamera.Notify(page.Find("outlineEdgeCheckBox").gameObject, "OnClick", null);
            UICamera.Notify(page.Find("showOriginIndicatorToggle").gameObject, "OnClick", null);
            // Until OK, the stored outline value is unchanged.
            Assert.Equal(outline, appearance.OutlineEdge.Value);

            window.OnHandleOkay();
            Assert.Equal(!outline, appearance.OutlineEdge.Value);
            Assert.Equal(!origin, appearance.ShowOriginIndicator.Value);
            var analytics = Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<StudioAnalyticsService>();
            // The report is matched by the event name of an origin-indicator event built with the
            // new value.
            Assert.Contains(analytics.Reports, r => r.Contains(new ToggleOriginIndicatorAnalyticsEvent(!origin).EventName));
        }

        [Fact]
        public void ThePreviewedBackgroundIsRestoredWhenClosedWithoutSaving()
        {
            var page = OpenPage(out var window);
            var appearance = global::Preferences.Instance.Appearance;
            var background = appearance.BackGroundColor.Value;
            var outline = appearance.OutlineEdge.Value;

            UICamera.Notify(page.Find("BackgroundColor").gameObject, "OnClick", null);
            PlayerLoopStandIn.RunFrame();
            var picker = Object.FindObjectOfType<ColorPickerDialog>().transform.Find("Panel");
            picker.Find("ColorInput").GetComponent<UIInput>().value = "#FF0000";
            // Typing a colour into the picker changes the stored background at once, before the
            // picker's Okay is clicked.
            Assert.Equal(Color.red, appearance.BackGroundColor.Value);
            UICamera.Notify(picker.Find("Okay").gameObject, "OnClick", null);
            // The picker's Okay updates the page's swatch, but the window itself has not been
            // saved.
            Assert.Equal(Color.red, page.Find("BackgroundColor").GetComponent<UISprite>().color);
            PlayerLoopStandIn.RunFrame();
            UICamera.Notify(page.Find("outlineEdgeCheckBox").gameObject, "OnClick", null);

            window.OnHandleClose();
            PlayerLoopStandIn.RunFrame();
            // Closing asks whether to save. Don't Save restores both the previewed background and
            // the staged outline toggle.
            UICamera.Notify(Object.FindObjectOfType<SaveNoCancelMessageDialog>().transform.Find("Panel/Don't Save").gameObject, "OnClick", null);

            Assert.Equal(background, appearance.BackGroundColor.Value);
            Assert.Equal(outline, appearance.OutlineEdge.Value);
        }
    }
}
