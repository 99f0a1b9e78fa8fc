/*
 * Opens the three-box Stack model in UndoScene and waits until every part has physical info. Each
 * test then gets a fresh GlobalConnectivityManager by clearing its singleton through reflection.
 * Tests feed parts to the manager through PartAddedSignal and PartRemovedSignal, hide parts
 * through ChangePartsHiddenAction, ask for snap transforms between a hole and a stud, and compare
 * axles for shared rotation.
 */
using System;
using System.Linq;
using System.Reflection;
using Studio.Connectivity;
using Studio.Tests.Undo;
using UnityEngine;
using Xunit;
using Zenject;
using Script.StudioZenject.Signals.Model;

namespace Studio.Tests.Connectivity
{
    public class ConnectivityTests
    {
        // box4.dat has a stud at (-10, 0, -10) and a hole at (10, 24, 10): the second box sits on the
        // first, the third stands apart.
        private const string Stack = "0 Stack\n0 Name: stack.ldr\n"
            + "1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n"
            + "1 1 -20 -24 20 1 0 0 0 1 0 0 0 1 box4.dat\n"
            + "1 2 200 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n";

        /// <summary>
        /// Same as the two-out overload when the test needs no SignalBus.
        /// </summary>
        private static LDrawPart[] OpenStack(out GlobalConnectivityManager manager)
        {
            return OpenStack(out manager, out _);
        }

        /// <summary>
        /// Returns the model's parts in step order, so indexes 0, 1 and 2 match the three box lines
        /// of Stack.
        /// </summary>
        private static LDrawPart[] OpenStack(out GlobalConnectivityManager manager, out SignalBus signalBus)
        {
            var container = UndoScene.Open("stack.ldr", Stack, out var studio);
            signalBus = container.Resolve<SignalBus>();
            var model = studio.LoadedFile.ActiveModel;
            var parts = model.Steps.SelectMany(s => s.SubParts).ToArray();
            // The stud and hole lists come with the physical info, so the connectivity calls below
            // wait for it.
            UndoScene.WaitUntil(() => model.IsFullyLoaded && parts.All(p => p.Model.IsFullyLoadedWithPhysicalInfo));
            // Clearing the private static _instance makes Instance build a new manager, so nothing
            // registered in an earlier test carries over.
            typeof(GlobalConnectivityManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            manager = GlobalConnectivityManager.Instance;
            return parts;
        }

        [Fact]
        public void PartsJoinedByStudsAndHolesFormAConnectedGroup()
        {
            var parts = OpenStack(out var manager, out var signalBus);
            // GameWorld hooks the manager to its signals and fires one as each part enters the scene.
            manager.initEventListenerForGameWorld(signalBus);
            foreach (var part in parts)
            {
                signalBus.Fire(new PartAddedSignal(part));
            }

            // Box 0 and box 1 connect through a stud and a hole; box 2 stands alone at x 200.
            Assert.Equal(new[] { parts[0], parts[1] }.ToHashSet(), manager.getConnectedParts(parts[0]).ToHashSet());
            Assert.Equal(new[] { parts[2] }, manager.getConnectedParts(parts[2]));

            // A removed part no longer links the group.
            signalBus.Fire(new PartRemovedSignal(parts[1].ParentStep, parts[1]));
            // With box 1 removed, box 0 has no neighbour left.
            Assert.Equal(new[] { parts[0] }, manager.getConnectedParts(parts[0]));
        }

        [Fact]
        public void HidingTwoSelectedPartsAtOnceUnlinksBoth()
        {
            var parts = OpenStack(out var manager, out var signalBus);
            manager.initEventListenerForGameWorld(signalBus);
            foreach (var part in parts)
            {
                signalBus.Fire(new PartAddedSignal(part));
            }

            // The selected, standing-apart box comes first; the box on top after it.
            parts[2].IsSelected = true;
            // redo applies the hide to both parts in the order given, with the selected part
            // first.
            new ChangePartsHiddenAction(new[] { parts[2], parts[1] }, true).redo();

            // Box 1 is unlinked as well, so box 0 ends up alone.
            Assert.Equal(new[] { parts[0] }, manager.getConnectedParts(parts[0]));
        }

        [Fact]
        public void ADraggedPartSnapsWithItsHoleOntoTheNearestStud()
        {
            var parts = OpenStack(out var manager);
            var dragged = parts[2];
            // box4.dat has exactly one hole and one stud, so Single picks them out.
            var hole = dragged.HoleMatrixItemList.Single();
            var stud = parts[0].StudMatrixItemList.Single();

            Assert.True(manager.getTransformToSnapIn(out var transform, dragged, hole.Position, parts[0], stud.Position));
            // The snapped position is the stud minus the hole offset: (-10, 0, -10) - (10, 24, 10)
            // = (-20, -24, -20), which puts the hole on the stud.
            Assert.Equal(new Vector3(-20, -24, -20), transform.GetPosition());

            // Nothing of the target part near the pointed place: no snap.
            Assert.False(manager.getTransformToSnapIn(out _, dragged, hole.Position, parts[0], stud.Position + new Vector3(100, 0, 0)));
        }

        [Fact]
        public void ConnectionsOnOneAxisTurnTogether()
        {
            var axle = NewAxle(Vector3.zero, Quaternion.identity);

            // An axle moved 8 along Y and turned 180° about X still shares the line of the first.
            // A 5-unit sideways shift or a 90° turn about X does not.
            Assert.True(GlobalConnectivityManager.IsRotatiblyConnectedConnection(axle, NewAxle(new Vector3(0, 8, 0), Quaternion.AngleAxis(180, Vector3.right))));
            Assert.False(GlobalConnectivityManager.IsRotatiblyConnectedConnection(axle, NewAxle(new Vector3(5, 0, 0), Quaternion.identity)));
            Assert.False(GlobalConnectivityManager.IsRotatiblyConnectedConnection(axle, NewAxle(Vector3.zero, Quaternion.AngleAxis(90, Vector3.right))));
        }

        /// <summary>
        /// updateConnectivityOrientationInfo runs right after construction, so the orientation data
        /// the comparison reads comes from the given matrix.
        /// </summary>
        private static Axle NewAxle(Vector3 position, Quaternion rotation)
        {
            var axle = new Axle(Matrix4x4.TRS(position, rotation, Vector3.one), false);
            axle.updateConnectivityOrientationInfo();
            return axle;
        }
    }
}
