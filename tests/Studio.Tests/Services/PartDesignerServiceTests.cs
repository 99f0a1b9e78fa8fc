/*
 * Checks that OpenPartDesigner opens the download page whenever the program cannot be found,
 * catching URLs through Application.OpenURLHandler. With no recorded path, the page opens
 * directly. The theory writes a recorded folder to PartDesignerPath.txt in the persistent data
 * folder. In one case the folder exists but holds no program, under Windows; in the other the
 * folder is missing, under macOS.
 */
using System.Collections.Generic;
using System.IO;
using Script.Services;
using Studio.Tests.BFF;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Services
{
    /// <summary>
    /// Part Designer as the set import's replace dialog opens it ("create custom part").
    /// </summary>
    public class PartDesignerServiceTests : System.IDisposable
    {
        // The links these tests catch go back to the browser stand-in for the tests after them.
        public void Dispose() => UnityEngine.Application.OpenURLHandler = null;

        private const string DownloadPage = "https://www.maker.example/v3/studio/partdesigner.page";

        [Fact]
        public void WithoutPartDesignerInstalledItsDownloadPageOpens()
        {
            _ = BackendStandIn.Port;
            var partDesigner = HostScene.LoadFirstScene(out _).Resolve<IPartDesignerService>();
            var opened = new List<string>();
            // Opened URLs are collected instead of going to a browser, so the test can compare
            // them.
            UnityEngine.Application.OpenURLHandler = opened.Add;

            partDesigner.OpenPartDesigner();

            Assert.Equal(new[] { DownloadPage }, opened);
        }

        [Theory]
        [InlineData(true, RuntimePlatform.WindowsEditor)]
        // A recorded folder that no longer exists.
        [InlineData(false, RuntimePlatform.OSXEditor)]
        public void ARecordedFolderWithoutThePartDesignerProgramAlsoOpensTheDownloadPage(bool folderExists, RuntimePlatform platform)
        {
            _ = BackendStandIn.Port;
            var partDesigner = HostScene.LoadFirstScene(out var root).Resolve<IPartDesignerService>();
            var folder = Path.Combine(root, "PartDesigner") + Path.DirectorySeparatorChar;
            if (folderExists)
                Directory.CreateDirectory(folder);
            // The recorded path is written after the scene loads but before the call, so
            // OpenPartDesigner reads it.
            File.WriteAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "PartDesignerPath.txt"), folder);
            var opened = new List<string>();
            UnityEngine.Application.OpenURLHandler = opened.Add;
            UnityEngine.Application.SetPlatform(platform);
            try
            {
                partDesigner.OpenPartDesigner();
            }
            finally
            {
                // The platform is reset in finally, so a failing call does not leave later tests
                // on Windows or macOS.
                UnityEngine.Application.SetPlatform(RuntimePlatform.LinuxPlayer);
            }

            Assert.Equal(new[] { DownloadPage }, opened);
        }
    }
}
