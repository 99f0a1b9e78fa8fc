/*
 * Checks the connect tool. When the mouse button is released, ConnectToolControlInfo takes the
 * stud or hole of the selected part nearest the viewport's last hit position. It passes that point
 * to ToolBar_SnapTool as FromConnectivity. The camera rig, raycast camera, brick control and tool
 * bar the component reads are built by hand and attached to the current viewport before the first
 * frame runs.
 */
using System.IO;
using System.Linq;
using Script.Supports;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class ConnectToolControlInfoTests
    {
        [Fact]
        public void ConnectToolTakesThePointOfTheSelectedPartNearestWhereThePointerLastHitIt()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo);
            // box4.dat: a stud at (-10, 0, -10), a hole at (10, 24, 10).
            var part = studio.getAllBricks()[0];
            var stud = part.StudMatrixItemList.Single();
            var hole = part.HoleMatrixItemList.Single();
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(new[] { part });
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(part, part);
            var viewport = ViewportsManager.Instance.CurrentViewport;
            viewport.ViewportCameraRig = new GameObject("CameraRig").AddComponent<ViewportCameraRig>();
            viewport.ViewportCameraRig.RaycastCamera = new GameObject("RaycastCamera").AddComponent<Camera>();
            // The camera sits midway between the stud's height (0) and the hole's (24).
            viewport.ViewportCameraRig.RaycastCamera.transform.position = new Vector3(0, 12, -200);
            viewport.ViewportBrickControl = new GameObject("BrickControl").AddComponent<ViewportBrickControl>();
            // The component acts only while the connect tool is the current tool mode.
            global::Preferences.Instance.BLStudioConfig.ToolMode = ToolModeT.ConnectTool;
            var toolBar = new GameObject("ToolBar_SnapTool").AddComponent<ToolBar_SnapTool>();
            new GameObject("ConnectToolControlInfo").AddComponent<ConnectToolControlInfo>();
            PlayerLoopStandIn.RunFrame();

            // 2 units off the hole, far nearer to it than to the stud 20 units away on two axes.
            viewport.ViewportBrickControl.LastHittedPos = hole.Position + new Vector3(2, 0, 0);
            // The component reacts to a mouse-up event read during the next frame.
            Event.QueueStandIn(new Event { rawType = EventType.MouseUp });
            PlayerLoopStandIn.RunFrame();
            Assert.Same(hole, toolBar.FromConnectivity);

            viewport.ViewportBrickControl.LastHittedPos = stud.Position;
            Event.QueueStandIn(new Event { rawType = EventType.MouseUp });
            PlayerLoopStandIn.RunFrame();
            Assert.Same(stud, toolBar.FromConnectivity);
            // SelectionManager.Instance is shared, so the selection is cleared for the tests that
            // follow.
            SelectionManager.Instance.clearSelection();
        }
    }
}
