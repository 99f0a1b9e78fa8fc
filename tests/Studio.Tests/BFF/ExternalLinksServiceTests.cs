using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Script.Services;
using Xunit;
using StudioPath = Script.Supports.StudioPath;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// External links as the start joins them: built-in defaults, the cached file, the backend's
    /// list merged over them and cached.
    /// </summary>
    public class ExternalLinksServiceTests
    {
        [Fact]
        public void TheBackendsLinksAreMergedOverTheDefaultsAndCached()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            var cacheDirectory = container.Resolve<StudioPath.CachedApplicationDataDirectory>().Path;
            // As on a run where the parts library has saved its cache there.
            Directory.CreateDirectory(cacheDirectory);
            var cacheFile = Path.Combine(cacheDirectory, "external_links_cache.json");

            var links = container.Resolve<IExternalLinksService>();
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => File.Exists(cacheFile)));

            Assert.True(links.TryGetExternalLink(ExternalLinkKeyEnum.HelpPage, out var help));
            Assert.Equal("https://help.maker.example/hc/en-us", help);
            Assert.True(links.TryGetExternalLink(ExternalLinkKeyEnum.Sketchfab_Login, out _));
            Assert.Contains("https://help.maker.example/hc/en-us", File.ReadAllText(cacheFile));
        }

        [Theory]
        [InlineData("{ \"/HelpPage\": \"https://cached.example/help\" }", "https://cached.example/help")]
        // An empty cache file leaves the built-in links.
        [InlineData("", "https://help.maker.example")]
        public void WithTheServiceDownTheCachedFileIsUsed(string cached, string expected)
        {
            _ = BackendStandIn.Port;
            // Written before the start, which makes the service (the tooltip service asks for it).
            var container = HostScene.LoadFirstScene(out _, root =>
            {
                var cacheDirectory = Path.Combine(root, "cache", "AppData");
                Directory.CreateDirectory(cacheDirectory);
                File.WriteAllText(Path.Combine(cacheDirectory, "external_links_cache.json"), cached);
            });

            var links = container.Resolve<IExternalLinksService>();

            Assert.True(links.TryGetExternalLink(ExternalLinkKeyEnum.HelpPage, out var help));
            Assert.Equal(expected, help);
        }
    }
}
