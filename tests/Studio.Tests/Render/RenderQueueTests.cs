/*
 * A POV-Ray render queued while a file load pauses the render queue must wait. The test checks
 * that it stays listed in TargetFileNames with no output file. It then checks that the render runs
 * once the pause flag is cleared and the queue is resumed.
 */
using System.IO;
using Studio.Tests.Editor;
using Xunit;

namespace Studio.Tests.Render
{
    public class RenderQueueTests
    {
        [Fact]
        public void APovRayRenderWaitsWhileAFileLoadHoldsTheQueue()
        {
            EditorScene.Load(out var root);
            RenderManager.Instance.PauseQueueByFileLoad();
            var config = new PovConfig { filePath = Path.Combine(root, "queued.png"), ImageFormat = "png", ImageWidth = 4, ImageHeight = 2 };

            MenuHandler.Current.OnHandleRenderByPov(config);
            // Five frames give the queue a chance to run the render. The file's absence shows the
            // pause holds.
            for (int i = 0; i < 5; i++)
            {
                UnityEngine.PlayerLoopStandIn.RunFrame();
            }
            Assert.False(File.Exists(config.filePath));
            Assert.Contains(config.filePath, RenderManager.Instance.TargetFileNames);

            // As GameWorld resumes it once the file is fully loaded.
            RenderManager.Instance.IsQueuePausedByFileLoad = false;
            RenderManager.Instance.CheckAndResume_PauseQueueBy();
            // Frames run until the image exists, after which its path is no longer in
            // TargetFileNames.
            EditorScene.RunFramesUntil(() => File.Exists(config.filePath));
            Assert.DoesNotContain(config.filePath, RenderManager.Instance.TargetFileNames);
        }
    }
}
