/*
 * Checks what the first scene sets up. That covers the path bindings taken from its asset, the
 * colour and part mappings of the test library, and connectivity for a part. It also checks that
 * InjectingInitializationSequence builds its steps in a child container.
 */
using System.IO;
using Script.Supports;
using Studio.Startup.Initialization;
using Studio.Startup.Initialization.Steps;
using Xunit;
using StudioPath = Script.Supports.StudioPath;

namespace Studio.Tests.Startup
{
    public class StartTests
    {
        [Fact]
        public void FirstSceneBindsEveryPathFromItsAsset()
        {
            var container = HostScene.LoadFirstScene(out var root);

            Assert.Equal(Path.Combine(root, "app", "ldraw"), container.Resolve<StudioPath.LDrawHomeDirectory>().Path);
            Assert.Equal(Path.Combine(root, "data", "PatcherUpdate.zip"), container.Resolve<StudioPath.PatcherUpdateZipFile>().Path);
            Assert.Equal(UnityEngine.Application.temporaryCachePath, container.Resolve<StudioPath.TemporaryCacheDirectory>().Path);
            // The container's AppDirectory is the very object held by the static Instance, so code
            // reaching the path either way sees one value.
            Assert.Same(container.Resolve<StudioPath.AppDirectory>(), StudioPathBase<StudioPath.AppDirectory>.Instance);
        }

        [Fact]
        public void TheInstallMapsColoursAndTheLibrarysPartAndGivesItsConnectivity()
        {
            var container = HostScene.LoadFirstScene(out _);

            // LDD's bright red is LDraw red; box4.dat is catalogue item bx4 and has its studs.
            Assert.Equal(4, container.Resolve<Studio.Application.Services.IColorLibrary>().GetLDrawColorCodeFromLDDId(21));
            Assert.Equal("bx4", container.Resolve<Studio.Application.Services.IPartInfoService>().GetFirstMappingInfoFromLDraw("box4.dat").BLItemNo);
            var connectivity = container.Resolve<Script.Physics.ConnectivityDatabaseService>();
            // Connectivity loads over frames, so frames are run until the part's physics is
            // reported loaded before its list is counted.
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => connectivity.IsPhysicsForModelLoaded("box4.dat"));
            Assert.Equal(2, connectivity.GetPhysicsListForModel("box4.dat").Count);
        }

        [Fact]
        public void InjectingSequenceResolvesItsStepsInASubContainer()
        {
            var container = HostScene.LoadFirstScene(out _);

            var sequence = new InjectingInitializationSequence(new[] { typeof(ApplyPatcherUpdateStep) }, container);
            var steps = sequence.GetSteps();

            Assert.IsType<ApplyPatcherUpdateStep>(Assert.Single(steps));
            // A second GetSteps returns the same list, so the steps are built only once.
            Assert.Same(steps, sequence.GetSteps());
            // The step type is bound only in the sub-container, so the scene container stays
            // without it.
            Assert.False(container.HasBinding<ApplyPatcherUpdateStep>());
        }
    }
}
