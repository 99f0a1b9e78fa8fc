/*
 * Checks the LXFML export popup from start to finish. It reads the version selected first, picks
 * version 7.0 and exports. It then checks that Confirmed carries that version, that Cancelled is
 * not raised, and that the choice is saved in IModelExportPreferences. A second popup from the
 * same factory must start on the saved choice.
 */
using Script.Preference;
using Script.UI_Script.Exporter;
using Script.UI_Script.Toolkit.Views;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.UI
{
    public class ExportLxfmlPopupTests
    {
        [Fact]
        public void TheVersionChosenIsConfirmedAndKeptForTheNextExport()
        {
            var container = HostScene.LoadFirstScene(out _);
            var factory = container.Resolve<ExportLxfmlPopupView.Factory>();
            var popup = factory.Create();
            LXFMLExportSettings? confirmed = null;
            var cancelled = false;
            popup.Confirmed += s => confirmed = s;
            popup.Cancelled += () => cancelled = true;
            // Read before any click, so it records the selection the popup shows when it opens.
            var shownFirst = popup.RadioButtonGroup.value;

            // The RadioButtonV70 constant serves both as a group value and as an index into the
            // queried buttons, so the query order must match these constants.
            DialogTests.Click(popup.RadioButtonGroup.Query<RadioButton>().ToList()[ExportLxfmlPopupView.RadioButtonV70]);
            DialogTests.Click(popup.ExportButton);

            Assert.Equal(ExportLxfmlPopupView.RadioButtonV50, shownFirst);
            Assert.Equal(LXFMLVersion.Version7_0, confirmed.Value.Version);
            Assert.False(cancelled);
            // The choice is written to the preferences as part of the export click, not later.
            Assert.Equal(LXFMLVersion.Version7_0, container.Resolve<IModelExportPreferences>().LXFMLExportVersion.Value);
            // A fresh popup from the same factory opens on the saved version, so each new popup
            // reads the preference when it is created.
            Assert.Equal(ExportLxfmlPopupView.RadioButtonV70, factory.Create().RadioButtonGroup.value);
        }
    }
}
