/*
 * Opens house.ldr and marks it modified. It then answers the save dialog that closing its tab or
 * quitting brings up, and checks the file on disk afterwards.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Editor
{
    /// <summary>
    /// The save prompt of a modified file, as closing its tab and quitting open it.
    /// </summary>
    public class SavePromptTests
    {
        /// <summary>
        /// The file is marked modified after one frame of loading, so any close has unsaved changes
        /// to ask about.
        /// </summary>
        private static BLStudio OpenModifiedHouse(out string path)
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            path = Path.Combine(root, "models", "house.ldr");
            studio.openModelByPath(path);
            PlayerLoopStandIn.RunFrame();
            studio.LoadedFile.IsModified = true;
            return studio;
        }

        /// <summary>
        /// A frame is run first so the dialog exists. The named button under its Panel child then
        /// gets an OnClick through UICamera.Notify.
        /// </summary>
        private static void Click(string button)
        {
            PlayerLoopStandIn.RunFrame();
            UICamera.Notify(Object.FindObjectOfType<SaveNoCancelMessageDialog>().transform.Find("Panel/" + button).gameObject, "OnClick", null);
        }

        [Fact]
        public void DontSaveClosesTheTabLeavingTheFileUnchanged()
        {
            var studio = OpenModifiedHouse(out var path);
            var text = File.ReadAllText(path);

            // Closing the tab raises the prompt. Don't Save must drop the tab and leave the file's
            // text exactly as it was read.
            Tabbar.Current.OpenedTabMap[studio.LoadedFile].close();
            Click("Don't Save");

            Assert.Empty(Tabbar.Current.OpenedTabMap);
            Assert.Equal(text, File.ReadAllText(path));
        }

        [Fact]
        public void QuittingWithAModifiedFileSavesItOnSaveAndQuits()
        {
            OpenModifiedHouse(out _);
            var saved = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName() + ".io");
            // Queued so the save file dialog returns this temporary .io path.
            SFB.StandaloneFileBrowser.Enqueue(saved);

            GameWorld.Current.ExitStudio();
            EditorScene.RunFramesUntil(() => Object.FindObjectOfType<SaveNoCancelMessageDialog>() != null);
            Click("Save");

            // RunFrame returns false once the player loop stops, so this waits for the quit to
            // finish before the saved file is checked.
            EditorScene.RunFramesUntil(() => !PlayerLoopStandIn.RunFrame());
            Assert.True(File.Exists(saved));
            PlayerLoopStandIn.Run(maxFrames: 1);
        }
    }
}
