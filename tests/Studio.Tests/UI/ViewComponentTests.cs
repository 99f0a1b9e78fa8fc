/*
 * Exercises individual UI components on their own, outside any dialog: the star rating, HTML
 * content, the home-screen main image, tooltips and tabs. Most tests load the first scene only to
 * get services such as the tween runner, the HTML formatter or the tooltip service. Time-based
 * behaviour is driven by stepping frames with PlayerLoopStandIn.RunFrame or by running frames
 * until a condition holds. Tests that replace global hooks, such as the URL opener, restore them
 * in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using Script.UI_Script.Toolkit.Views;
using Studio.UI.Animation;
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.UI
{
    public class ViewComponentTests
    {
        [Fact]
        public void StarRatingClickSetsTheRatingFillsTheStarsAndBouncesThem()
        {
            var container = HostScene.LoadFirstScene(out _);
            // The stars and their layout come from the cloned view asset, so the click position
            // used below depends on that asset.
            var root = Resources.Load<VisualTreeAsset>("Views/StarRatingViewComponent").CloneTree();
            var rating = new StarRatingViewComponent(root, container.Resolve<ITweenRunner>());
            int changed = 0;
            rating.RatingValue.ValueChanged += (_, _) => changed++;

            // The view file places the stars side by side; the click lands inside the third.
            var third = rating.StarElements[2].worldBound;
            // The event carries the centre point of the third star's world bounds and has the star
            // as its target, and it is sent through the root. Locating the star by position or by
            // target both give the third star.
            using (var evt = ClickEvent.GetPooled(new Vector2(third.x + third.width / 2, third.y + third.height / 2)))
            {
                evt.target = rating.StarElements[2];
                root.SendEvent(evt);
            }

            // The rating is one-based: clicking the star at index 2 gives a rating of 3, and the
            // value changes exactly once.
            Assert.Equal(3, rating.RatingValue.Value);
            Assert.Equal(1, changed);
            // Every star up to and including the clicked one gets the filled class, and the ones
            // after it do not.
            Assert.Equal(new[] { true, true, true, false, false },
                rating.StarElements.Select(s => s.ClassListContains(StarRatingViewComponent.StarFilledClassName)));

            // The bounce grows the stars and brings them back to their size.
            float largest = 0f;
            // Frames run for half a second of wall-clock time while the largest scale is tracked.
            // The bounce must peak above 1.1 and settle back to 1 within that window, so a longer
            // tween would fail the checks below.
            var deadline = System.DateTime.UtcNow.AddSeconds(0.5);
            while (System.DateTime.UtcNow < deadline)
            {
                PlayerLoopStandIn.RunFrame();
                largest = System.Math.Max(largest, rating.StarElements[2].resolvedStyle.scale.value.x);
                // The sleep lets real time pass between frames, so time-based tweens advance on
                // each frame.
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(largest > 1.1f);
            Assert.Equal(1f, rating.StarElements[2].resolvedStyle.scale.value.x, 3);
            // The fourth star was not clicked and is also expected to end at scale 1.
            Assert.Equal(1f, rating.StarElements[3].resolvedStyle.scale.value.x, 3);
        }

        [Fact]
        public void HtmlBecomesLabelsWhoseLinksOpenThroughTheUrlOpener()
        {
            var container = HostScene.LoadFirstScene(out _);
            var opened = new List<string>();
            // URL opening is captured into a list instead of reaching the system. The finally
            // block resets the handler so that later tests are not affected.
            UnityEngine.Application.OpenURLHandler = opened.Add;
            try
            {
                var root = new VisualElement();
                var content = new WebContentViewComponent(root, container.Resolve<IHTMLToVisualElementFormatter>());
                // The input holds two paragraphs, a bold tag, an encoded ampersand and a link, to
                // cover each rewrite the formatter performs.
                content.AddHTML("<p>Hello <b>world</b> &amp; more</p><p>See <a href=\"http://127.0.0.1/x\">this</a></p>");
                // An image slot is added with no texture and filled afterwards, to check that a
                // texture supplied later reaches the element's background.
                content.AddImage(null);
                content.UpdateImage(1, new Texture2D(2, 2));

                var labels = root.Query<Label>().ToList();
                // Each paragraph becomes its own Label; bold is kept as a rich-text tag and the
                // entity is decoded to "&".
                Assert.Equal("Hello <b>world</b> & more", labels[0].text);
                // Anchors become link tags wrapped in a colour and an underline, so they render as
                // links inside the label.
                Assert.Equal("See <link=\"http://127.0.0.1/x\"><color=#40a0ff><u>this</u></color></link>", labels[1].text);
                Assert.NotNull(root[1].resolvedStyle.backgroundImage.texture);

                using (var over = PointerOverLinkTagEvent.GetPooled("http://127.0.0.1/x", "this"))
                {
                    over.target = labels[1];
                    labels[1].SendEvent(over);
                }
                // Hovering a link tag switches the shared cursor manager to its Link state.
                Assert.Equal(MouseCursorManager.MouseState.Link, MouseCursorManager.Current.State);
                using (var up = PointerUpLinkTagEvent.GetPooled("http://127.0.0.1/x", "this"))
                {
                    up.target = labels[1];
                    labels[1].SendEvent(up);
                }
                // Releasing the pointer over the link opens its URL exactly once through
                // Application.OpenURL, which the handler above records.
                Assert.Equal(new[] { "http://127.0.0.1/x" }, opened);
            }
            finally
            {
                UnityEngine.Application.OpenURLHandler = null;
            }
        }

        [Fact]
        public void MainImageShowsTheSlideTextureAndMarksLoadingWithoutOne()
        {
            var element = new VisualElement();
            var mainImage = new Script.UI_Script.Toolkit.Views.HomeScreen.MainImageViewComponent(element);

            // Slide data without a texture marks the element with the loading class. Setting data
            // with a texture removes the class and uses the texture as the background.
            mainImage.Data = new ImageSlideData();
            Assert.True(element.ClassListContains("item--loading"));

            var texture = new Texture2D(4, 4);
            mainImage.Data = new ImageSlideData { Texture = texture };
            Assert.False(element.ClassListContains("item--loading"));
            Assert.Same(texture, element.resolvedStyle.backgroundImage.texture);
        }

        /// <summary>
        /// Records what the tooltip manipulator asks to show: the data's text, or defaultText when
        /// that text is null. Hiding clears the record back to null.
        /// </summary>
        private class TooltipRecorder : Studio.UI.Handler.ITooltipHandler<Script.UI_Script.Toolkit.StudioTooltip>
        {
            public string Shown;

            public void ShowTooltip(Script.UI_Script.Toolkit.StudioTooltip data, string defaultText = null) => Shown = data.Text ?? defaultText;

            public void HideTooltip() => Shown = null;
        }

        [Fact]
        public void TooltipShowsAfterTheHoverDelayAndHidesOnLeave()
        {
            HostScene.LoadFirstScene(out _);
            var tooltips = new TooltipRecorder();
            var button = new Button();
            // A one-second delay is long enough that a single frame cannot show the tooltip.
            var manipulator = new Script.UI_Script.Toolkit.StudioTooltipManipulator(tooltips, "Export", timeDelay: 1f);
            button.AddManipulator(manipulator);

            using (var enter = PointerEnterEvent.GetPooled(Vector2.zero))
            {
                enter.target = button;
                button.SendEvent(enter);
            }
            // After one frame the tooltip is still hidden; frames then run until the delay has
            // passed and the text appears.
            PlayerLoopStandIn.RunFrame();
            Assert.Null(tooltips.Shown);
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => tooltips.Shown == "Export");

            using (var leave = PointerLeaveEvent.GetPooled(Vector2.zero))
            {
                leave.target = button;
                button.SendEvent(leave);
            }
            // Leaving hides the tooltip at once, with no frames run.
            Assert.Null(tooltips.Shown);
        }

        [Fact]
        public void TheTooltipServiceShowsAnElementsTooltipWithItsShortcut()
        {
            var container = HostScene.LoadFirstScene(out _);
            var tooltips = container.Resolve<Script.Services.TooltipService>();
            var button = new Button();
            // A shortcut item is passed together with the text, and the service appends its key
            // binding to the tooltip text. The 0.05 s delay keeps the wait short.
            button.AddManipulator(new Script.UI_Script.Toolkit.StudioTooltipManipulator(tooltips, "Undo",
                Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT.Undo, timeDelay: 0.05f));

            using (var enter = PointerEnterEvent.GetPooled(Vector2.zero))
            {
                enter.target = button;
                button.SendEvent(enter);
            }
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => tooltips.IsTooltipVisible);

            // The shortcut is shown in parentheses after the text.
            Assert.Equal("Undo (Ctrl+Z)", tooltips.TooltipText);
        }

        private enum Page { One, Two }

        /// <summary>
        /// Counts activations up and deactivations down, so 1 means active and 0 means balanced.
        /// </summary>
        private class PageListener : ITabListener
        {
            public int Active;

            public void Activate() => Active++;

            public void Deactivate() => Active--;
        }

        [Fact]
        public void TabButtonsSwitchTheShownTabAndItsListener()
        {
            var buttons = new[] { new Button(), new Button() };
            var pages = new[] { new VisualElement(), new VisualElement() };
            var tabs = new TabViewComponent<Page>(inactiveTabClass: "tab--inactive", activeTabButtonClass: "tab--active");
            // The true argument makes Page.One the tab shown first.
            tabs.AddTab(Page.One, buttons[0], pages[0], true);
            tabs.AddTab(Page.Two, buttons[1], pages[1]);
            var one = new PageListener();
            var two = new PageListener();
            tabs.SetListenerForTab(one, Page.One);
            tabs.SetListenerForTab(two, Page.Two);
            Page? changedTo = null;
            tabs.CurrentTabChanged += tab => changedTo = tab;
            // The listener was set after Page.One was already current and still got Activate, so
            // setting a listener on the current tab activates it immediately.
            Assert.Equal(1, one.Active);

            DialogTests.Click(buttons[1]);

            Assert.Equal(Page.Two, changedTo);
            // Switching tabs deactivates the old tab's listener and activates the new one.
            Assert.Equal((0, 1), (one.Active, two.Active));
            // The hidden page gets display None and the inactive class, and the new tab's button
            // gets the active class.
            Assert.Equal(DisplayStyle.None, pages[0].resolvedStyle.display);
            Assert.True(pages[0].ClassListContains("tab--inactive"));
            Assert.True(buttons[1].ClassListContains("tab--active"));

            // Setting the current tab to null deactivates the shown tab without activating
            // another.
            tabs.CurrentTab = null;
            Assert.Equal(0, two.Active);
        }
    }
}
