using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class SceneKeysTests
    {
        private static void Press(KeyCode key, KeyCode modifier)
        {
            Input.SetKey(modifier, true);
            try
            {
                Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = key });
                PlayerLoopStandIn.RunFrame();
            }
            finally
            {
                Input.SetKey(modifier, false);
            }
        }

        [Fact]
        public void TheSceneKeysFitTheSelectionAndFocusTheSearch()
        {
            // A user who does not open the home screen on start, with the second part selected.
            var container = EditorScene.Open("house.ldr", out var studio);
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo);
            var selection = container.Resolve<SelectionManager>();
            var part = studio.getAllBricks()[1];
            selection.addToSelection(new[] { part });

            // Shift+F: the view fits the selected part, looking at its centre.
            Press(KeyCode.F, KeyCode.LeftShift);
            var camera = ViewportsManager.Instance.HoverViewport.OrbitControl.transform;
            Assert.True(Vector3.Cross(selection.getBoundsOfSelectingBricks().center - camera.position, camera.forward).magnitude < 0.001f);
            // Ctrl+F puts the keyboard in the palette's search box.
            Press(KeyCode.F, KeyCode.LeftControl);
            Assert.True(KeyboardShortCutManager.IsFocusInTextBox());
        }
    }
}
