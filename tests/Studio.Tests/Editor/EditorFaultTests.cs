/*
 * Checks two editor behaviours: a model named on the command line opens when build mode starts and
 * gives its part colours, and leaving the editor scene saves the recent-parts bucket to disk.
 */
using System.Collections.Generic;
using System.IO;
using Script.Services;
using Studio.Application.Signals.FileState;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Studio.Tests.Editor
{
    public class EditorFaultTests
    {
        [Fact]
        public void AFileOpenedFromTheCommandLineGivesTheColoursOfAllItsParts()
        {
            LDraw.LDrawScene.Load(out var root);
            // The parsed arguments are edited before build mode loads, so the "files" entry names
            // the house as if it had been passed on the command line.
            StudioLauncherLib.parseArguments()["files"] = new List<string> { Path.Combine(root, "models", "house.ldr") };
            var container = EditorScene.LoadBuildMode();
            var loaded = 0;
            container.Resolve<SignalBus>().Subscribe<FileFullyLoadedSignal>(() => loaded++);

            // The empty model's load ends in the frame the file opens, before the file's part models are loaded.
            EditorScene.RunFramesUntil(() => loaded == 2);
            // One more frame lets the colour service pick up the loaded parts.
            UnityEngine.PlayerLoopStandIn.RunFrame();

            Assert.Equal(new[] { 4, 1, 2 }, container.Resolve<ILoadedModelColorService>().CurrentColors);
        }

        [Fact]
        public void LeavingTheEditorWritesTheRecentParts()
        {
            EditorScene.Load(out _);
            BucketLibrary.Instance.Recent.AddItem(new BucketItem { ModelFileName = "box4.dat", ColorCode = 4 });
            var recentFile = StudioPathInfoManager.Instance.BucketFolderDirectory + "Recent";

            // Loading scene 0 leaves the editor, and the Recent file must be written by then.
            SceneManager.LoadScene(0);

            Assert.Contains("box4.dat", File.ReadAllText(recentFile));
        }
    }
}
