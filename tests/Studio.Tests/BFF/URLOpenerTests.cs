/*
 * Checks that the IURLOpener the first scene binds rewrites a URL covered by the redirect file to
 * the local BackendStandIn port and keeps the rest of its path, while other URLs pass through
 * unchanged.
 */
using System.Collections.Generic;
using Script.Services;
using Xunit;

namespace Studio.Tests.BFF
{
    public class URLOpenerTests
    {
        [Fact]
        public void TheRedirectFileAppliesToOpenedLinks()
        {
            var port = BackendStandIn.Port;
            var opened = new List<string>();
            var opener = HostScene.LoadFirstScene(out _).Resolve<IURLOpener>();
            // Replacing OpenURLHandler records each URL the opener hands to Unity.
            UnityEngine.Application.OpenURLHandler = opened.Add;

            opener.OpenURL("https://studio-bff.example/api/");
            opener.OpenURL("https://ldraw.org");

            Assert.Equal(new[] { $"http://127.0.0.1:{port}/api/", "https://ldraw.org" }, opened);
        }
    }
}
