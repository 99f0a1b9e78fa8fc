/*
 * Editor-scene tests over several behaviours: sub-model view history, failed opens, model-context
 * counts, colour tracking, making and breaking up sub-models, closing files and tabs, and the
 * collider budget. Each test loads a fresh editor scene whose root holds the test models and opens
 * files through BLStudio.openModelByPath. Tests that need loaded parts, colliders or colours pump
 * frames until the active model reports loaded, since loading continues over frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.Architecture;
using Script.Services;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests.Editor
{
    public class EditorTests
    {
        [Fact]
        public void ViewingASubModelAndGoingBackToTheParentRestoresTheParent()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "castle.mpd"));
            var file = studio.LoadedFile;
            var castle = file.ActiveModel;

            // ViewSubModel records castle as the parent before the active model is switched to the
            // second sub-model.
            SubModelViewHistoryManager.Instance.ViewSubModel(castle);
            file.ActiveModel = file.SubModels[1];

            Assert.True(SubModelViewHistoryManager.Instance.HasHistory);
            // BackToParent restores the recorded model and pops it, leaving the history empty.
            SubModelViewHistoryManager.Instance.BackToParent();
            Assert.Same(castle, file.ActiveModel);
            Assert.False(SubModelViewHistoryManager.Instance.HasHistory);
        }

        [Fact]
        public void GoingBackWithNoHistoryShowsTheMainModel()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            // The history follows the editor from before the file opens, as the sub-model views make it.
            var history = SubModelViewHistoryManager.Instance;
            studio.openModelByPath(Path.Combine(root, "models", "castle.mpd"));
            var file = studio.LoadedFile;
            file.ActiveModel = file.SubModels[1];

            // With nothing recorded, BackToParent falls back to SubModels[0], the main model.
            history.BackToParent();

            Assert.Same(file.SubModels[0], file.ActiveModel);
        }

        [Fact]
        public void AFileThatCannotBeReadLeavesTheOpenFilesAsTheyWere()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            var house = studio.LoadedFile;

            // missing.ldr does not exist, so the loaded file and the tab list must stay unchanged.
            studio.openModelByPath(Path.Combine(root, "models", "missing.ldr"));

            Assert.Same(house, studio.LoadedFile);
            Assert.Single(container.Resolve<TabbarManager>().OpenedLDrawFileList);
        }

        [Fact]
        public void TheModelContextCountsTheLoadedModelsCollidersConnectionsBricksAndSteps()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var contextService = container.Resolve<IModelContextService>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            var model = studio.LoadedFile.ActiveModel;
            // IsFullyLoadedWithPhysicalInfo is awaited because the collider and connectivity lists
            // fill after plain loading.
            EditorScene.RunFramesUntil(() => model.IsFullyLoadedWithPhysicalInfo);

            var context = contextService.GetLoadedModelContext();

            var box = model.Steps[0].SubParts.First().Model;
            Assert.False(context.IsSubmodel);
            // The house has three bricks in two steps.
            Assert.Equal(3, context.Bricks);
            Assert.Equal(2, context.Steps);
            // Checking Count > 0 stops the product test below from passing as 3 × 0 = 0.
            Assert.True(box.ColliderList.Count > 0);
            // The totals are three times one box's lists, which holds because all three bricks are
            // the same box.
            Assert.Equal(3 * box.ColliderList.Count, context.Colliders);
            Assert.Equal(3 * box.ConnectivityList.Count, context.Connectivities);
        }

        [Fact]
        public void AnActiveSubModelCountsAsASubmodelInTheModelContext()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "castle.mpd"));
            studio.LoadedFile.ActiveModel = studio.LoadedFile.SubModels[1];
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoaded);

            Assert.True(container.Resolve<IModelContextService>().GetLoadedModelContext().IsSubmodel);
        }

        [Fact]
        public void ChangingAPartsColourUpdatesTheLoadedModelsColoursOnTheNextFrame()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var colors = container.Resolve<ILoadedModelColorService>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            var firstPart = studio.LoadedFile.ActiveModel.Steps[0].SubParts.First();
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoaded);

            container.Resolve<BLStudioWrapper>().changeBrickColor(firstPart, 14);
            // The colour service updates on the next frame, so [4, 1, 2] becomes [14, 1, 2].
            UnityEngine.PlayerLoopStandIn.RunFrame();

            Assert.Equal(new[] { 14, 1, 2 }, colors.CurrentColors);
        }

        [Fact]
        public void PartsMadeIntoASubModelAndTakenOutAgainKeepTheirPlaces()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var wrapper = container.Resolve<BLStudioWrapper>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            // UniTask.WaitUntil is run to completion by pumping frames.
            HostScene.RunFramesUntilDone(Cysharp.Threading.Tasks.UniTask.WaitUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo));
            var step = studio.LoadedFile.ActiveModel.Steps[1];
            var parts = step.SubParts.ToList();

            // The step's parts are replaced by one part whose model holds them; the file then has
            // the main model plus one sub-model.
            var subModelPart = wrapper.createSubmodel(parts);

            Assert.Same(subModelPart, Assert.Single(step.SubParts));
            Assert.Equal(parts, subModelPart.Model.Steps.Single().SubParts);
            Assert.Equal(2, studio.LoadedFile.SubModels.Count);

            // A second sub-model made of the same parts' copies, linked to the first, shows the first.
            var other = wrapper.createSubmodel(new List<LDrawPart> { new LDrawPart(parts[0]) { ParentStep = step } });
            var selection = container.Resolve<SelectionManager>();
            selection.clearSelection();
            selection.addToSelection(new[] { subModelPart, other });
            // Linking the two selected sub-model parts makes them share the first's model.
            wrapper.linkSelectingSubModels(false);
            Assert.Same(subModelPart.Model, other.Model);
            // The linked copy is removed so only the first sub-model part remains to break up.
            wrapper.removeBrick(other, false);

            wrapper.partsOutSubmodel(subModelPart, false, false, true);

            // Breaking up the sub-model puts its parts back in order and in place, with the step's
            // colours 1 and 2.
            Assert.Equal(parts.Select(p => p.Position), step.SubParts.Select(p => p.Position));
            Assert.Equal(new[] { 1, 2 }, step.SubParts.Select(p => p.ColorCode));
        }

        [Fact]
        public void ClosingTheLoadedFileLoadsTheLastOpenFileAndClosingTheLastClearsIt()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var tabbarManager = container.Resolve<TabbarManager>();
            var allClosed = 0;
            container.Resolve<SignalBus>().Subscribe<AllFilesClosedSignal>(() => allClosed++);
            // An empty model is opened first so that closing the house has a file to fall back to.
            studio.newEmptyModel();
            var empty = studio.LoadedFile;
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));

            tabbarManager.CloseLDrawFile(studio.LoadedFile);
            Assert.Same(empty, studio.LoadedFile);
            Assert.Empty(empty.ActiveModel.Steps.SelectMany(s => s.SubPrimitives));
            // AllFilesClosedSignal is not raised while a file is still open.
            Assert.Equal(0, allClosed);

            tabbarManager.CloseLDrawFile(empty);
            // Closing the last file clears LoadedFile and raises the signal exactly once.
            Assert.Null(studio.LoadedFile);
            Assert.Equal(1, allClosed);
        }

        [Fact]
        public void TheColliderBudgetDropsTheSmallestCollidersWhenFullAndResetsWhenAFileLoads()
        {
            var container = EditorScene.Load(out var root);
            var budget = ColliderCountManager.Instance;
            // Starts from an empty budget regardless of earlier tests.
            budget.Reset();
            var holder = new GameObject("Colliders");
            var collider = holder.AddComponent<BoxCollider>();
            // 220000 distinct volumes are all accepted, one collider object reused for each.
            for (long volume = 1; volume <= 220000; volume++)
            {
                Assert.True(budget.AddCollider(volume, collider));
            }

            // Full: the smallest 20000 volumes go, and smaller colliders are refused from then on.
            Assert.True(budget.CanAddCollider(300000));
            Assert.False(budget.CanAddCollider(10));

            // Opening a file resets the budget, so a volume of 10 is accepted again.
            container.Resolve<BLStudio>().openModelByPath(Path.Combine(root, "models", "house.ldr"));
            Assert.True(budget.CanAddCollider(10));
        }

        [Fact]
        public void ClosingTheLastFilesTabOpensTheHomeScreen()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var homeScreens = 0;
            container.Resolve<SignalBus>().Subscribe<Studio.Application.Signals.HomeScreenOpenSignal>(() => homeScreens++);
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));

            // Closing the only tab clears the loaded file, empties the tab map and opens the home
            // screen once.
            Tabbar.Current.OpenedTabMap[studio.LoadedFile].close(true);

            Assert.Null(studio.LoadedFile);
            Assert.Empty(Tabbar.Current.OpenedTabMap);
            Assert.Equal(1, homeScreens);
        }
    }
}
