/*
 * Drives menu commands and their shortcuts on loaded models and checks the model, selection, undo
 * history and written files. PressCtrl holds left Ctrl, queues a key-down event and runs one
 * frame, so each shortcut goes through the normal input path instead of a direct call. Some tests
 * call MenuHandler.Current directly instead. Undo and redo are checked by snapshotting parts,
 * steps or written file text before an edit and comparing after Ctrl+Z or Ctrl+Y. Sub-model parts
 * find their model in a later frame, so tests wait for it before acting.
 */
using System.IO;
using System.Linq;
using Script.Preference;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests.Shortcuts
{
    public class MenuCommandTests
    {
        private static DiContainer OpenHouse(out BLStudio studio) => Open("house.ldr", out studio);

        private static DiContainer Open(string model, out BLStudio studio) => EditorScene.Open(model, out studio);

        private static void PressCtrl(KeyCode key)
        {
            // Ctrl is released in the finally block, so a failing frame cannot leave it held for
            // the next test.
            Input.SetKey(KeyCode.LeftControl, true);
            try
            {
                Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = key });
                PlayerLoopStandIn.RunFrame();
            }
            finally
            {
                Input.SetKey(KeyCode.LeftControl, false);
            }
        }

        [Fact]
        public void CtrlCThenCtrlVAddsASelectedCopyOfThePartAndCtrlZTakesBackOnlyTheLastPaste()
        {
            var container = OpenHouse(out var studio);
            var selection = container.Resolve<SelectionManager>();
            var count = studio.getAllBricks().Count;
            var original = studio.getAllBricks()[0];
            selection.addToSelection(new[] { original });

            PressCtrl(KeyCode.C);
            // Copying alone must not change the part count.
            Assert.Equal(count, studio.getAllBricks().Count);
            PressCtrl(KeyCode.V);

            var parts = studio.getAllBricks();
            Assert.Equal(count + 1, parts.Count);
            // After the paste, only the new copy is selected, and it is a different object placed
            // with the original's name, position and colour.
            var copy = Assert.Single(selection.SelectingList);
            Assert.NotSame(original, copy);
            Assert.Contains(copy, parts);
            Assert.Equal(original.PartName, copy.PartName);
            Assert.Equal(original.Position, copy.Position);
            Assert.Equal(original.ColorCode, copy.ColorCode);
            // Ctrl+Z takes back only the last paste.
            PressCtrl(KeyCode.V);
            // Worked count: the second paste brings the model to count+2, and one undo takes it
            // back to count+1.
            PressCtrl(KeyCode.Z);
            Assert.Equal(count + 1, studio.getAllBricks().Count);
        }

        private static void Press(KeyCode key)
        {
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = key });
            PlayerLoopStandIn.RunFrame();
        }

        [Fact]
        public void CtrlZBringsBackTheDeletedPartsInTheirPlacesAndCtrlYDeletesThemAgain()
        {
            OpenHouse(out var studio);
            var steps = studio.LoadedFile.ActiveModel.Steps;
            // Each step's parts are copied to a list, so the check below needs the same parts back
            // in the same steps and order.
            var before = steps.Select(s => s.SubParts.ToList()).ToList();

            PressCtrl(KeyCode.A);
            // Ctrl+A selects every part, and Delete is pressed without Ctrl.
            Press(KeyCode.Delete);
            Assert.Empty(studio.getAllBricks());
            PressCtrl(KeyCode.Z);
            Assert.Equal(before, steps.Select(s => s.SubParts.ToList()));
            // Redo deletes the parts again.
            PressCtrl(KeyCode.Y);
            Assert.Empty(studio.getAllBricks());
        }

        [Fact]
        public void AddStepAndHideAreTakenBackByCtrlZ()
        {
            var container = OpenHouse(out var studio);
            var part = studio.getAllBricks()[0];
            container.Resolve<SelectionManager>().addToSelection(new[] { part });

            // Ctrl+L hides the selected part and Ctrl+T adds a step. The undos take them back in
            // reverse order: first the step, leaving two, then the hide.
            PressCtrl(KeyCode.L);
            PressCtrl(KeyCode.T);
            PressCtrl(KeyCode.Z);
            Assert.Equal(2, studio.LoadedFile.ActiveModel.Steps.Count);
            PressCtrl(KeyCode.Z);
            Assert.False(part.IsHided);
        }

        [Fact]
        public void ASubModelMadeAndReleasedGivesThePartsBackInTheirStepsAndGoes()
        {
            var container = OpenHouse(out var studio);
            var file = studio.LoadedFile;
            // Describes each step of the main model as colour@position entries. The string
            // compares layouts without relying on object identity, since releasing a sub-model
            // gives back parts rather than the same objects.
            string Steps() => string.Join(" STEP ", file.MainModel.Steps.Select(s => string.Join(",", s.SubParts.Select(p => p.ColorCode + "@" + p.Position))));
            var before = Steps();
            container.Resolve<SelectionManager>().addToSelection(studio.getAllBricks());

            // Grouping everything leaves a single sub-model part in the first step and empties the
            // second step.
            PressCtrl(KeyCode.G);
            var subModelPart = Assert.Single(file.MainModel.Steps[0].SubParts);
            Assert.Empty(file.MainModel.Steps[1].SubParts);
            EditorScene.RunFramesUntil(() => subModelPart.Model != null);
            // Ctrl+U releases the sub-model: the layout returns, and the sub-model file is no
            // longer written.
            PressCtrl(KeyCode.U);

            Assert.Equal(before, Steps());
            Assert.DoesNotContain("Submodel.ldr", file.Write());
            // The first undo brings the sub-model back. The second undo takes back its creation,
            // which leaves the main model as the only model.
            PressCtrl(KeyCode.Z);
            Assert.Contains("0 FILE Submodel.ldr", file.Write());
            PressCtrl(KeyCode.Z);
            Assert.Equal(before, Steps());
            Assert.Same(file.MainModel, Assert.Single(file.SubModels));
            PressCtrl(KeyCode.Y);
            // Redo makes the sub-model again, and it holds three parts across its steps.
            Assert.Equal(3, Assert.Single(file.MainModel.Steps[0].SubParts).Model.Steps.Sum(s => s.SubParts.Count()));
        }

        [Fact]
        public void TheSelectedControlPointsOfTheBentPartAreLockedAndUnlocked()
        {
            var container = Open("castle.mpd", out var studio);
            var flexible = container.Resolve<FlexibleBrickManager>();
            var part = studio.getAllBricks().First(p => p.PartName == "tower.ldr");
            // The tower's model loads in a later frame, so the test waits for it before activating
            // the part.
            EditorScene.RunFramesUntil(() => part.Model != null);
            flexible.ActivateFlexibleBrick(part);
            // Selects the last sub-part in the first step; the lock call acts on the selected
            // control points.
            part.Model.Steps[0].SubParts.Last().IsSelected = true;

            flexible.LockOrUnlockFlexiblePartControlPoints();
            // The first call locks control point 1, and the second unlocks it.
            Assert.Equal(new[] { 1 }, part.Model.LockedControlPointIndexSet);
            flexible.LockOrUnlockFlexiblePartControlPoints();
            Assert.Empty(part.Model.LockedControlPointIndexSet);
            // Leaves flexible editing again, so no active flexible part stays behind.
            flexible.DeactivateFlexibleBrick();
        }

        [Fact]
        public void AnAssemblyEditedInPlaceKeepsSelectAllToItsPartsUntilReturnToUpperModel()
        {
            var container = Open("castle.mpd", out var studio);
            var selection = container.Resolve<SelectionManager>();
            var part = studio.getAllBricks().First(p => p.PartName == "tower.ldr");
            EditorScene.RunFramesUntil(() => part.Model != null);

            container.Resolve<BLStudioWrapper>().EditAssemblyBrick(part);
            PressCtrl(KeyCode.A);
            // While the assembly is edited in place, Ctrl+A selects within it; both of its
            // sub-parts are in the selection.
            Assert.Equal(2, selection.SelectingList.Intersect(part.AllSubBricks).Count());

            MenuHandler.Current.HandleReturnToUpperModel();
            // Returning to the upper model ends the in-place edit.
            Assert.Null(AssemblyManager.Instance.EditingPart);
        }

        [Fact]
        public void HideOrShowHidesTheSelectionAndShowAllBringsItBack()
        {
            var container = OpenHouse(out var studio);
            var selection = container.Resolve<SelectionManager>();
            var part = studio.getAllBricks()[0];
            selection.addToSelection(new[] { part });

            // Hiding also drops the part from the selection and marks the file modified.
            MenuHandler.Current.HandleHideOrShow();
            Assert.True(part.IsHided);
            Assert.Empty(selection.SelectingList);
            Assert.True(studio.LoadedFile.IsModified);

            MenuHandler.Current.HandleShowAll();
            Assert.False(part.IsHided);
        }

        [Fact]
        public void CtrlBHidesTheGroundAndItsPreference()
        {
            var container = OpenHouse(out _);
            var basePlate = container.Resolve<IBasePlatePreferences>();
            var hidden = basePlate.IsHidden.Value;

            PressCtrl(KeyCode.B);

            // The stored preference and the ground in the world must both flip.
            Assert.Equal(!hidden, basePlate.IsHidden.Value);
            Assert.Equal(!hidden, GameWorld.Current.IsHidedGround);
        }

        [Fact]
        public void ExportAsLDrawWritesTheModelToTheFileNamed()
        {
            OpenHouse(out var studio);
            var path = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName() + ".ldr");
            // The queued path is what the save dialog returns, so no dialog waits for input.
            SFB.StandaloneFileBrowser.Enqueue(path);

            MenuHandler.Current.HandleExportAsLDraw();

            Assert.Equal(studio.LoadedFile.Write(), File.ReadAllText(path));
            // Exporting writes the file without changing the document's own path.
            Assert.NotEqual(path, studio.LoadedFile.FilePath);
        }

        [Fact]
        public void ExportAsColladaWritesTheFileNamed()
        {
            OpenHouse(out _);
            var path = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName() + ".dae");
            SFB.StandaloneFileBrowser.Enqueue(path);

            MenuHandler.Current.HandleExportAsCollada();

            // The file appears in a later frame, so frames are run until it exists before it is
            // read.
            EditorScene.RunFramesUntil(() => File.Exists(path));
            Assert.Contains("<COLLADA", File.ReadAllText(path));
        }

        [Fact]
        public void ASubModelIsViewedAndLeftAgain()
        {
            var container = OpenHouse(out var studio);
            var file = studio.LoadedFile;
            var selection = container.Resolve<SelectionManager>();
            selection.addToSelection(studio.getAllBricks());
            MenuHandler.Current.HandleCreateIntoSubmodel();
            // After the part is made, the selection holds only the new sub-model part.
            var subModelPart = Assert.Single(selection.SelectingList);
            // The new part finds its sub-model through the model library in a later frame.
            EditorScene.RunFramesUntil(() => subModelPart.Model != null);

            MenuHandler.Current.HandleViewSubmodel();
            // Viewing the sub-model makes it the active model, and returning makes the main model
            // active again.
            Assert.Same(subModelPart.Model, file.ActiveModel);

            MenuHandler.Current.HandleReturnToUpperModel();
            Assert.Same(file.MainModel, file.ActiveModel);
        }

        [Fact]
        public void CtrlTAddsAStepThatNewPartsGoInto()
        {
            OpenHouse(out var studio);
            var steps = studio.LoadedFile.ActiveModel.Steps.Count;

            // The new step is added at the end.
            PressCtrl(KeyCode.T);

            Assert.Equal(steps + 1, studio.LoadedFile.ActiveModel.Steps.Count);
            var part = new LDrawPart(studio.getAllBricks()[0]);
            studio.addBrick(part);
            // A part added afterwards goes into the last step.
            Assert.Same(studio.LoadedFile.ActiveModel.Steps.Last(), part.ParentStep);
        }

        [Fact]
        public void TheStepKeysChooseTheStepNewPartsGoInto()
        {
            OpenHouse(out var studio);
            var steps = studio.LoadedFile.ActiveModel.Steps;
            var shortcuts = KeyboardShortCutManager.current;
            // The current bindings are copied and shift+ctrl+u is added for going to the previous
            // step. Plain ctrl+u stays the sub-model release key.
            shortcuts.UpdateShortcut(new System.Collections.Generic.Dictionary<string, Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT>(shortcuts.KeyStringToShortcutItemDic)
            {
                ["shift+ctrl+u"] = Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT.GotoPreviousStep
            });

            Input.SetKey(KeyCode.LeftShift, true);
            try
            {
                // Two presses from the current step lead to the first step, which is where the new
                // part is then added.
                PressCtrl(KeyCode.U);
                PressCtrl(KeyCode.U);
            }
            finally
            {
                Input.SetKey(KeyCode.LeftShift, false);
            }
            var part = new LDrawPart(studio.getAllBricks()[0]);
            studio.addBrick(part);

            Assert.Same(steps[0], part.ParentStep);
            // Escape deselects the parts.
            SelectionManager.Instance.addToSelection(new[] { part });
            // Escape is pressed without modifiers and clears the selection.
            Press(KeyCode.Escape);
            Assert.Empty(SelectionManager.Instance.SelectingList);
        }
    }
}
