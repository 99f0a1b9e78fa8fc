using Studio.Connectivity;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class SelectionKeysTests
    {
        [Fact]
        public void MoveAndRotateKeysFollowATurnedCamera()
        {
            // A user who does not open the home screen on start.
            var container = EditorScene.Open("house.ldr", out var studio);
            var part = studio.getAllBricks()[0];
            container.Resolve<SelectionManager>().addToSelection(new[] { part });
            // The camera turned a quarter about the vertical: its right is world back (-z), its left world forward.
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform.rotation = Quaternion.Euler(0, 90, 0);
            var unit = container.Resolve<global::Preferences>().BLStudioConfig.GridType.UnitValueXZ();

            // The left arrow moves the part one grid step to the camera's left, not along world x.
            var before = part.Position;
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = KeyCode.LeftArrow });
            PlayerLoopStandIn.RunFrame();
            Assert.True(part.Position - before == Vector3.forward * unit, $"moved by {part.Position - before}");

            // W turns it a quarter about the camera's right (world z), not world x: its z axis stays, its x axis turns.
            var matrix = part.TransformMatrix;
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = KeyCode.W });
            PlayerLoopStandIn.RunFrame();
            Assert.True(part.TransformMatrix.MultiplyVector(Vector3.forward) == matrix.MultiplyVector(Vector3.forward));
            var turn = Quaternion.AngleAxis(90, Vector3.back);
            Assert.True(part.TransformMatrix.MultiplyVector(Vector3.right) == turn * matrix.MultiplyVector(Vector3.right));
        }
    }
}
