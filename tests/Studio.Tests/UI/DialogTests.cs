/*
 * Each test loads the first scene through HostScene to get a dependency container, resolves a
 * dialog or popup factory from it and creates a view. The test subscribes to the view's result
 * events, then drives the view with synthetic click events. It checks the label texts, the value
 * passed to the result handler, and whether the view's elements have left the panel. No frames are
 * run, so each click's submit and close must finish inside the click itself. The Click helper is
 * shared with the other UI test classes.
 */
using Script.UI_Script.Toolkit.Views;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.UI
{
    public class DialogTests
    {
        /// <summary>
        /// Builds a pooled ClickEvent, targets it at the element and dispatches it on that element,
        /// so click handlers registered there run as if a user had clicked. The using block returns
        /// the event to the pool after dispatch, so it must not be kept past this call.
        /// </summary>
        internal static void Click(VisualElement element)
        {
            using (var evt = ClickEvent.GetPooled())
            {
                evt.target = element;
                element.SendEvent(evt);
            }
        }

        [Fact]
        public void OkayDialogShowsItsTextsAndOkaySubmitsTrueAndCloses()
        {
            var container = HostScene.LoadFirstScene(out _);
            // Only the title and content are given, so the button text checked below comes from
            // the dialog's own default.
            var dialog = (OkayDialog)container.Resolve<IOkayDialog.Factory>().Create(new IOkayDialog.InitializationData { Title = "Error", Content = "Bad" });
            // Starts as null so the assertion can tell "never submitted" apart from a false
            // answer.
            bool? result = null;
            dialog.Submitted += r => result = r;

            Assert.Equal("Error", dialog.TitleLabel.text);
            Assert.Equal("Bad", dialog.ContentLabel.text);
            Assert.Equal("OK", dialog.OkayButton.text);
            Click(dialog.OkayButton);

            Assert.True(result);
            // The status is read at once, without awaiting or running frames, so closing must
            // already have finished inside the click.
            Assert.True(dialog.AwaitClose().Status == Cysharp.Threading.Tasks.UniTaskStatus.Succeeded);
            // A null parent shows that the dialog's root was detached from the panel on close.
            Assert.Null(dialog.VisualElement.parent);
        }

        [Fact]
        public void OkayDialogWithCheckboxReportsTheCheckboxAndCloseCountsAsNo()
        {
            var container = HostScene.LoadFirstScene(out _);
            var panel = container.Resolve<IViewRootFactory>().Panel;
            // OkayButtonText is set here, so the OK button shows "Close" instead of the default
            // text.
            var dialog = (OkayDialogWithCheckbox)container.Resolve<IOkayDialogWithCheckbox.Factory>().Create(
                new IOkayDialogWithCheckbox.InitializationData { Title = "T", Content = "C", CheckboxText = "Stay", OkayButtonText = "Close" });
            IOkayDialogWithCheckbox.SubmitData? result = null;
            dialog.Submitted += r => result = r;
            Assert.Equal("Close", dialog.OkayButton.text);
            // Besides the tooltip panel, which the tooltip service keeps there.
            Assert.Equal(3, panel.childCount);

            // The checkbox is ticked before closing, so the submitted data carries IsChecked true
            // even though the close button, not OK, ends the dialog.
            Click(dialog.Checkbox);
            Click(dialog.CloseButton);

            // result.Value throws if Submitted never fired, so this line also proves that closing
            // submits.
            Assert.False(result.Value.IsOkay);
            Assert.True(result.Value.IsChecked);
            // The popup and its backdrop are gone; the tooltip panel stays.
            Assert.Equal(1, panel.childCount);
        }

        [Fact]
        public void YesNoDialogAnswersWithTheButtonPressed()
        {
            var container = HostScene.LoadFirstScene(out _);
            // Only NoButtonText is set, so the yes button falls back to its default "Yes".
            var dialog = (YesNoDialog)container.Resolve<IYesNoDialog.Factory>().Create(new IYesNoDialog.InitializationData { Title = "T", Content = "C", NoButtonText = "Later" });
            bool? result = null;
            dialog.Submitted += r => result = r;
            Assert.Equal("Yes", dialog.YesButton.text);
            Assert.Equal("Later", dialog.NoButton.text);

            Click(dialog.NoButton);

            // Assert.False on a bool? also fails on null, so this checks both that Submitted fired
            // and that it carried false.
            Assert.False(result);
        }

        [Fact]
        public void ConfirmationDialogConfirmGivesTrueOnceAndCloseAfterwardsGivesNothing()
        {
            var container = HostScene.LoadFirstScene(out _);
            var dialog = (ConfirmationDialog)container.Resolve<IConfirmationDialog.Factory>().Create(
                new IConfirmationDialog.InitializationData { Title = "Update", Content = "Install?", ConfirmButtonText = "Update", CancelButtonText = "Not now" });
            int calls = 0;
            bool? result = null;
            // calls counts every submission, so any second Submitted from the later Close would
            // show up.
            dialog.Submitted += r => { calls++; result = r; };
            int closed = 0;
            dialog.Closed += () => closed++;
            Assert.Equal("Install?", dialog.ContentLabel.text);
            Assert.Equal("Not now", dialog.CancelButton.text);

            Click(dialog.ConfirmButton);
            // Closing after a confirm must not submit again: calls stays at 1, and Closed is
            // raised only once across the confirm and this Close.
            dialog.Close();

            Assert.True(result);
            Assert.Equal(1, calls);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void LoadingOverlayShowsItsLabelUntilClosed()
        {
            var container = HostScene.LoadFirstScene(out _);
            // The factory takes the label text directly instead of an initialization object.
            var overlay = container.Resolve<ILoadingOverlayView.Factory>().Create("Importing model");
            Assert.Equal("Importing model", ((LoadingOverlayView)overlay).TaskLabel.text);

            // The label is changed while the overlay is shown and read back after Close, so the
            // property keeps its value after the overlay has been detached.
            overlay.LabelText = "Done";
            overlay.Close();

            Assert.Equal("Done", overlay.LabelText);
            // Only the tooltip panel stays.
            Assert.Equal(1, container.Resolve<IViewRootFactory>().Panel.childCount);
        }

        [Fact]
        public void AnalyticsConsentRevisitCanOptOutAndAskToDeleteTheData()
        {
            var container = HostScene.LoadFirstScene(out _);
            // The view is created without data and is filled in afterwards through the Data
            // property.
            var view = (UnityAnalyticsConsentView)container.Resolve<IUnityAnalyticsConsentView.Factory>().Create();
            IUnityAnalyticsConsentView.Result? result = null;
            view.Submitted += r => result = r;
            // This is a revisit: having confirmed before hides the first-launch content, and while
            // tracking is still on the delete-data option stays hidden.
            view.Data = new IUnityAnalyticsConsentView.InitializationData { IsOptedIn = true, HasPreviouslyConfirmed = true, HasPreviouslyTrackedData = true };
            Assert.Equal(DisplayStyle.None, view.FirstLaunchContent.resolvedStyle.display);
            Assert.Equal(DisplayStyle.None, view.DeletePreviousDataElement.resolvedStyle.display);

            Click(view.EnableTrackingToggle);
            // Turning tracking off reveals the delete-data option, switching its display from None
            // to Flex.
            Assert.Equal(DisplayStyle.Flex, view.DeletePreviousDataElement.resolvedStyle.display);
            Click(view.DeletePreviousDataToggle);
            Click(view.ConfirmButton);

            // The result reflects the toggles as they are at confirm time: opted out, with
            // deletion requested.
            Assert.False(result.Value.IsOptedIn);
            Assert.True(result.Value.DeleteData);
        }

        [Fact]
        public void CriticalNotificationPopupShowsItsDataAndReportsItsButtons()
        {
            var container = HostScene.LoadFirstScene(out _);
            var view = (CriticalNotificationPopupView)container.Resolve<ICriticalNotificationPopupView.Factory>().Create();
            int confirmed = 0, updates = 0;
            view.ConfirmButtonClicked += () => confirmed++;
            view.UpdateButtonClicked += () => updates++;
            // With HasImage set and no image supplied yet, the loading spinner is expected to
            // show. ShowUpdateButton false hides the update button.
            view.Data = new ICriticalNotificationPopupView.InitializationData
            {
                Title = "Maintenance", HasImage = true, ShowDismissToggle = true, DismissText = "Don't show again",
                ConfirmText = "OK", ShowUpdateButton = false
            };
            // The HTML is rendered through the content view into a Label inside ContentContainer,
            // and the paragraph tag does not appear in the label text.
            view.ContentView.AddHTML("<p>Servers are down.</p>");

            Assert.Equal("Maintenance", view.TitleLabel.text);
            Assert.Equal("Servers are down.", view.ContentContainer.Q<Label>().text);
            Assert.Equal(DisplayStyle.Flex, view.LoadingSpinner.resolvedStyle.display);
            Assert.Equal(DisplayStyle.None, view.UpdateButton.resolvedStyle.display);
            // The wheel scroll size is taken from the container's IScrollSettings, so the popup
            // follows the shared scroll speed.
            Assert.Equal(container.Resolve<Studio.UI.IScrollSettings>().ScrollSpeed, view.ScrollView.mouseWheelScrollSize);

            Click(view.DismissToggle);
            Click(view.ConfirmButton);

            // DismissValue is nullable and .Value throws if the toggle never reported, so the
            // toggle click must have set it.
            Assert.True(view.DismissValue.Value);
            Assert.Equal(1, confirmed);
            Assert.Equal(0, updates);
        }
    }
}
