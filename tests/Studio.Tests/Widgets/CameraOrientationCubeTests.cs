/*
 * Checks that a click on the orientation cube raises OrientationSelected with the face under the
 * pointer. The presenter's CameraRotation is taken into account, and a click that misses the cube
 * raises nothing. The view's private texture field is set by reflection, since nothing else wires
 * it here.
 */
using Studio.Presentation.Camera;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Views;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class CameraOrientationCubeTests
    {
        [Fact]
        public void AClickOnTheCubeGivesTheOrientationOfTheFaceUnderThePointer()
        {
            HostScene.LoadFirstScene(out _);
            // A 640 x 480 UI camera 500 units back on the z axis; the cube at the origin lies
            // under its centre pixel, (320, 240).
            var uiCamera = new GameObject("UI Camera").AddComponent<UnityEngine.Camera>();
            uiCamera.pixelRect = new Rect(0f, 0f, 640f, 480f);
            uiCamera.transform.position = new Vector3(0f, 0f, -500f);
            UICamera.currentCamera = uiCamera;
            var cube = new GameObject("Orientation Cube");
            var texture = cube.AddComponent<UITexture>();
            texture.width = 64;
            texture.height = 64;
            var view = cube.AddComponent<CameraOrientationCubeViewComponent>();
            // Sets the private field by name; renaming _textureComponent breaks this line at run
            // time.
            typeof(CameraOrientationCubeViewComponent).GetField("_textureComponent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(view, texture);
            var presenter = new CameraOrientationCubePresenter(view, new SharedCameraOrientationCubeService());
            var picked = new System.Collections.Generic.List<CameraOrientation>();
            presenter.OrientationSelected += picked.Add;

            // The pointer at the view's centre: the cube facing the camera shows its back face, which gives the front
            // view; turned a quarter, its left face.
            UICamera.currentTouch.pos = new Vector2(320f, 240f);
            UICamera.Notify(cube, "OnClick", null);
            // A quarter turn about the vertical axis, so the same pixel now falls on another face.
            presenter.CameraRotation = Quaternion.Euler(0f, 90f, 0f);
            UICamera.Notify(cube, "OnClick", null);
            // A corner of the view misses the cube.
            UICamera.currentTouch.pos = new Vector2(289f, 209f);
            UICamera.Notify(cube, "OnClick", null);

            // Only two picks were made: the third click added nothing.
            Assert.Equal(new[] { CameraOrientation.Front, CameraOrientation.Left }, picked);
        }
    }
}
