/*
 * Builds the about dialog view from its UI template, with a version and a recording link handler.
 * It then fires a link pointer-up on the first label and checks the version text and the link
 * opened.
 */
using System.Collections.Generic;
using Script.UI_Script.Toolkit.Views;
using Studio.UI.Handler;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The partner build's about dialog, made from the container the start builds (no factory names it).
    /// </summary>
    public class AboutPartnerDialogTests
    {
        /// <summary>
        /// Records each link the view asks to open, so the test can read them back instead of
        /// opening them.
        /// </summary>
        private class Links : ILinkHandler
        {
            public readonly List<string> Opened = new List<string>();

            public void OpenLink(string link) => Opened.Add(link);
        }

        [Fact]
        public void ItsLicenceLinksOpenTheirPages()
        {
            var container = HostScene.LoadFirstScene(out _);
            var links = new Links();
            var view = container.Instantiate<AboutPartnerDialogView>(container.Resolve<IViewRootFactory>().Create("Views/AboutPartnerDialogView"),
                new IAboutDialogView.InitializationData { Version = "2.1.0" }, links);
            var label = view.Content.Query<Label>().First();

            // The pooled event is released when disposed. Its target is set to the label before
            // sending, and the '#Cycles' link id is expected to open exactly one licence page.
            using (var up = PointerUpLinkTagEvent.GetPooled("#Cycles", "Cycles"))
            {
                up.target = label;
                label.SendEvent(up);
            }

            Assert.Equal("Version 2.1.0", view.VersionLabel.text);
            Assert.Equal(new[] { "https://www.apache.org/licenses/LICENSE-2.0" }, links.Opened);
        }
    }
}
