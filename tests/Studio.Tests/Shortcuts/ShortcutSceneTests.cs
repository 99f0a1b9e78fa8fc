/*
 * Drives a real key press through the build-mode scene. Parts of an opened model are first aligned
 * so their positions change. Then Ctrl is held, a Z key-down is queued and one frame is run, which
 * must restore the earlier positions.
 */
using System.Linq;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class ShortcutSceneTests
    {
        [Fact]
        public void CtrlZPressedInTheBuildModeSceneUndoesTheLastEdit()
        {
            // A user who does not open the home screen on start.
            var container = EditorScene.Open("house.ldr", out var studio);
            var parts = studio.getAllBricks().ToArray();
            var before = parts.Select(p => p.Position).ToArray();
            container.Resolve<SelectionManager>().addToSelection(parts);
            container.Resolve<BLStudioWrapper>().AlignSelectingBricks(BLStudio.AlignDirectionT.Top, true, true);
            PlayerLoopStandIn.RunFrame();
            Assert.NotEqual(before, parts.Select(p => p.Position));

            // Ctrl is global input state, so it is released in finally even when the frame throws.
            Input.SetKey(KeyCode.LeftControl, true);
            try
            {
                Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = KeyCode.Z });
                PlayerLoopStandIn.RunFrame();
            }
            finally
            {
                Input.SetKey(KeyCode.LeftControl, false);
            }

            Assert.Equal(before, parts.Select(p => p.Position));
        }
    }
}
