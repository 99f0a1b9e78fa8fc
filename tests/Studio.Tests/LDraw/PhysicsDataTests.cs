/*
 * Checks the connectivity and collider databases resolved from the scene container. Physics for a
 * model becomes available asynchronously after it is first asked for. WaitUntilLoaded therefore
 * polls every 5 ms for up to 10 seconds, then asserts once and fails if the deadline passed. The
 * tests also show that lookups ignore case, that a variant shares its base part's list, and that
 * physics can come from a custom folder or from a file's embedded collider text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Script.Physics;
using Studio.Application.Services.Physics;
using Studio.Connectivity;
using Xunit;

namespace Studio.Tests.LDraw
{
    public class PhysicsDataTests
    {
        private static void WaitUntilLoaded(IPhysicsDatabaseService service, string modelFileName)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!service.IsPhysicsForModelLoaded(modelFileName) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(5);
            }
            Assert.True(service.IsPhysicsForModelLoaded(modelFileName));
        }

        [Fact]
        public void ConnectivityAndCollidersAreIndexedThenReadPerModelOnFirstAsk()
        {
            var container = LDrawScene.Load(out _);
            var connectivity = container.Resolve<ConnectivityDatabaseService>();
            var colliders = container.Resolve<ColliderDatabaseService>();

            // Not loaded at the start; the wait below polls until it is.
            Assert.False(connectivity.IsPhysicsForModelLoaded("box4.dat"));
            WaitUntilLoaded(connectivity, "box4.dat");
            var points = connectivity.GetPhysicsListForModel("BOX4.DAT");
            Assert.Equal(new[] { PhysicalT.Stud, PhysicalT.Hole }, new[] { points[0].ConnType, points[1].ConnType });
            // m13 is the y translation of the second point's matrix, so the hole sits 24 units up.
            Assert.Equal(24f, points[1].TransformMatrix.m13);

            // The update folder's collider file replaces the one in the LDraw home.
            WaitUntilLoaded(colliders, "box4.dat");
            Assert.Equal(ColliderShape.Cylinder, colliders.GetPhysicsListForModel("box4.dat")[1].Shape);
            // A variant uses its base part's physics.
            Assert.True(colliders.IsPhysicsForModelLoaded("box4v.dat"));
            Assert.Same(colliders.GetPhysicsListForModel("box4.dat"), colliders.GetPhysicsListForModel("box4v.dat"));
            // A part without physics files counts as loaded, with an empty list.
            Assert.True(colliders.IsPhysicsForModelLoaded("nosuchpart.dat"));
            Assert.Empty(colliders.GetPhysicsListForModel("nosuchpart.dat"));
        }

        [Fact]
        public void CustomPartPhysicsComeFromTheCustomFolderAndFromTheOpenedFile()
        {
            var container = LDrawScene.Load(out _);
            var colliders = container.Resolve<ColliderDatabaseService>();
            var parser = container.Resolve<IPhysicsLoadingService>();

            WaitUntilLoaded(colliders, "mybrick.dat");
            Assert.Equal(ColliderShape.Sphere, Assert.Single(colliders.GetPhysicsListForModel("mybrick.dat")).Shape);

            // A comment line followed by a box line of fifteen numbers parses, while a box line of
            // only three numbers gives null.
            var embedded = parser.ParseColliderFile(new[] { "# from an .io file", "box 1 0 0 0 0 1 0 0 0 0 1 0 1 2 3" });
            Assert.Null(parser.ParseColliderFile(new[] { "box 1 0 0" }));
            // The key Embedded is later found as embedded.dat.
            colliders.UpdateLoadedFileCustomPhysics(new Dictionary<string, ColliderFile> { { "Embedded", embedded } });
            Assert.Equal(2f, Assert.Single(colliders.GetPhysicsListForModel("embedded.dat")).Size.y);
        }
    }
}
