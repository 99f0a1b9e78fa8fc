using Studio.Presentation.Camera;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Views;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class CameraOrientationCubeTests
    {
        // The presenter that joins these needs KeyboardShortCutManager, which is not built yet; this checks what it
        // stands on: the view's pointer position in pixels and the face the shared cube finds there.
        [Fact]
        public void CubeViewGivesPointerInPixelsAndCubeFindsTheFaceThere()
        {
            HostScene.LoadFirstScene(out _);
            var uiCamera = new GameObject("UI Camera").AddComponent<UnityEngine.Camera>();
            uiCamera.pixelRect = new Rect(0f, 0f, 640f, 480f);
            uiCamera.transform.position = new Vector3(0f, 0f, -500f);
            UICamera.currentCamera = uiCamera;
            var cube = new GameObject("Orientation Cube");
            var texture = cube.AddComponent<UITexture>();
            texture.width = 64;
            texture.height = 64;
            var view = cube.AddComponent<CameraOrientationCubeViewComponent>();
            typeof(CameraOrientationCubeViewComponent).GetField("_textureComponent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(view, texture);
            Vector2 clicked = default;
            view.Clicked += p => clicked = p;

            UICamera.currentTouch.pos = new Vector2(320f, 240f);
            UICamera.Notify(cube, "OnClick", null);

            Assert.Equal(32f, clicked.x, 3);
            Assert.Equal(32f, clicked.y, 3);
            var service = new SharedCameraOrientationCubeService();
            var facing = new IOrientationCube.CubeState { Rotation = Quaternion.identity };
            Assert.True(service.TryGetHitCubeFaceForClickPoint(facing, clicked / 64f, out var face));
            Assert.Equal(CubeFace.Back, face);
            var turned = facing with { Rotation = Quaternion.Inverse(Quaternion.Euler(0f, 90f, 0f)) };
            Assert.True(service.TryGetHitCubeFaceForClickPoint(turned, clicked / 64f, out face));
            Assert.Equal(CubeFace.Left, face);
            Assert.False(service.TryGetHitCubeFaceForClickPoint(facing, new Vector2(0.02f, 0.02f), out _));
        }
    }
}
