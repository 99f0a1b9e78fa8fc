/*
 * Covers undo and redo through the UndoRedoManager singleton for step moves, submodel unlinks,
 * reference-image transforms, hidden, locked and name flags, image add, remove, opacity and
 * overlay, and part swaps. Each test opens a file through UndoScene first, and the history is kept
 * per open file. Most tests make the change themselves, by hand or by calling the action's redo,
 * and only then add the action, so the recorded action must match the state already applied. Other
 * tests cover the 500-action limit and what happens when an undo throws.
 */
using System.Collections.Generic;
using System.Linq;
using PriviNex.PartUtils;
using Script.Services;
using Script.UndoRedo;
using Script.UndoRedo.Selectables;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Undo
{
    public class UndoRedoTests
    {
        /// <summary>
        /// Points to the singleton instance, whose contents follow the file that is currently open.
        /// </summary>
        private static UndoRedoManager History => UndoRedoManager.Instance;

        /// <summary>
        /// Calls redo to apply the change and then adds the action to the history. addAction does
        /// not apply anything itself, which is why other tests make the change by hand before
        /// recording.
        /// </summary>
        private static void Record(UndoAction action)
        {
            action.redo();
            History.addAction(action);
        }

        [Fact]
        public void MovingAPartToAnotherStepIsUndoneAndRedone()
        {
            UndoScene.Open("house.ldr", out var studio);
            var steps = studio.LoadedFile.ActiveModel.Steps;
            var part = steps[1].SubParts.First();
            var before = steps[1].SubParts.ToList();

            // The action is created before the move, so it can capture the step the part is in
            // now.
            var action = new UpdateStepInfoAction(steps[0], new List<LDrawPart> { part });
            BLStudioWrapper.Instance.updateStepInfo(steps[0], new List<LDrawPart> { part }, false);
            History.addAction(action);
            Assert.Same(steps[0], part.ParentStep);
            Assert.True(studio.LoadedFile.IsModified);

            // Undo puts the part back in its original place in step 1, and step 0 is left with a
            // single part.
            History.Undo();
            Assert.Equal(before, steps[1].SubParts);
            Assert.Single(steps[0].SubParts);

            History.Redo();
            Assert.Same(steps[0], part.ParentStep);
            // The only undone action has been redone, so nothing remains to redo.
            Assert.True(History.IsEmpty_Redo);
        }

        [Fact]
        public void MovingPartsIntoANewStepRemovesThatStepOnUndoAndPutsItBackOnRedo()
        {
            UndoScene.Open("house.ldr", out var studio);
            var file = studio.LoadedFile;
            var model = file.ActiveModel;
            var part = model.Steps[1].SubParts.Last();
            var newStep = new LDrawStep();
            // A new empty step is inserted at index 2, which makes three steps.
            BLStudioWrapper.Instance.insertStep(file, model, 2, newStep, false, true);

            // The true flag marks the step as newly created, so undoing removes it again: the
            // count drops from 3 to 2 and the part returns to step 1.
            var action = new UpdateStepInfoAction(newStep, new List<LDrawPart> { part }, true);
            BLStudioWrapper.Instance.updateStepInfo(newStep, new List<LDrawPart> { part }, false);
            History.addAction(action);

            History.Undo();
            Assert.Equal(2, model.Steps.Count);
            Assert.Same(model.Steps[1], part.ParentStep);

            History.Redo();
            Assert.Equal(3, model.Steps.Count);
            Assert.Same(model.Steps[2], part.ParentStep);
        }

        [Fact]
        public void UnlinkingASubModelPartIsUndoneAndRedone()
        {
            UndoScene.Open("castle.mpd", out var studio);
            var tower = studio.LoadedFile.SubModels.Single(m => m.FileName == "tower.ldr");
            var part = studio.LoadedFile.ActiveModel.Steps[0].SubParts.First();
            // The copy is a new model built from the tower submodel under a new file name; the
            // action records the part with its old and new model.
            var copy = new LDrawModel(studio.LoadedFile, tower, true) { FileName = "tower (2).ldr" };

            var action = new UnlinkSubmodelAction(part, tower, copy);
            // Linking the part to the copy is what performs the unlink.
            BLStudioWrapper.Instance.linkAPartToSubModel(part, copy, false);
            History.addAction(action);

            History.Undo();
            Assert.Same(tower, part.Model);
            // Undo also restores the part's name to the original submodel's file name.
            Assert.Equal("tower.ldr", part.PartName);
            History.Redo();
            Assert.Same(copy, part.Model);
        }

        [Fact]
        public void UnlinkingSeveralSubModelPartsIsUndoneForEachPart()
        {
            UndoScene.Open("castle.mpd", out var studio);
            var tower = studio.LoadedFile.SubModels.Single(m => m.FileName == "tower.ldr");
            var parts = studio.LoadedFile.ActiveModel.Steps[0].SubParts.Take(2).ToList();
            var copies = parts.Select((p, i) => new LDrawModel(studio.LoadedFile, tower, true) { FileName = "tower (" + (i + 2) + ").ldr" }).ToList();

            // The three lists line up by index: part i had model i and is given copy i.
            var action = new UnlinkSubmodelsAction(parts, new List<LDrawModel> { tower, tower }, copies);
            for (int i = 0; i < parts.Count; i++)
            {
                BLStudioWrapper.Instance.linkAPartToSubModel(parts[i], copies[i], false);
            }
            History.addAction(action);

            History.Undo();
            Assert.All(parts, p => Assert.Same(tower, p.Model));
            History.Redo();
            Assert.Equal(copies, parts.Select(p => p.Model));
        }

        [Fact]
        public void MovingAReferenceImageIsUndoneAndRedone()
        {
            UndoScene.Open("house.ldr", out _);
            var image = new ReferenceImage { Position = new Vector3(1, 2, 3) };
            // The before and after maps start out equal; after the image is moved,
            // UpdateNewTransformsToCurrent fills the after side from its current state.
            var before = new Dictionary<ISelectable, Matrix4x4> { [image] = Matrix4x4.TRS(image.Position, image.Rotation, image.Scale) };
            var action = new TransformSelectablesAction(before, new Dictionary<ISelectable, Matrix4x4>(before));

            image.Position = new Vector3(40, 0, 0);
            image.Rotation = Quaternion.AngleAxis(90, Vector3.up);
            action.UpdateNewTransformsToCurrent();
            History.addAction(action);

            History.Undo();
            Assert.Equal(new Vector3(1, 2, 3), image.Position);
            // Undo restores rotation as well as position, back to the identity rotation of a new
            // image.
            Assert.Equal(Quaternion.identity, image.Rotation);
            History.Redo();
            Assert.Equal(new Vector3(40, 0, 0), image.Position);
        }

        [Fact]
        public void HidingIsUndoneToEachItemsOwnState()
        {
            UndoScene.Open("house.ldr", out _);
            var hidden = new ReferenceImage { IsHidden = true };
            var shown = new ReferenceImage();

            // Both images are set to hidden, and undo restores each one's own earlier state
            // instead of a shared value.
            Record(new ChangeSelectableHiddenAction(new ISelectable[] { hidden, shown }, true));
            Assert.True(shown.IsHidden);

            History.Undo();
            Assert.True(hidden.IsHidden);
            Assert.False(shown.IsHidden);
        }

        [Fact]
        public void LockingIsUndoneAndRedone()
        {
            UndoScene.Open("house.ldr", out _);
            var image = new ReferenceImage();

            Record(new ChangeSelectableLockedAction(new ISelectable[] { image }, true));
            History.Undo();
            Assert.False(image.IsLocked);
            History.Redo();
            Assert.True(image.IsLocked);
        }

        [Fact]
        public void RenamingIsUndoneBackToNoCustomName()
        {
            UndoScene.Open("house.ldr", out _);
            var image = new ReferenceImage();

            // Undo returns the custom name to null, its state before the rename.
            Record(new RenameRenameableAction(new IRenameable[] { image }, "Front view"));
            History.Undo();
            Assert.Null(image.CustomName);
            History.Redo();
            Assert.Equal("Front view", image.CustomName);
        }

        [Fact]
        public void TheHistoryKeepsTheLast500ActionsOfAFile()
        {
            UndoScene.Open("house.ldr", out _);
            var image = new ReferenceImage();
            // Records 501 renames, "name 0" through "name 500". With at most 500 actions kept, the
            // first is dropped, and undoing the other 500 returns the name to "name 0" and empties
            // the undo history.
            for (int i = 0; i <= 500; i++)
            {
                Record(new RenameRenameableAction(new IRenameable[] { image }, "name " + i));
            }

            for (int i = 0; i < 500; i++)
            {
                History.Undo();
            }

            Assert.True(History.IsEmpty_Undo);
            Assert.Equal("name 0", image.CustomName);
        }

        [Fact]
        public void AnUndoThatFailsIsDroppedFromBothHistories()
        {
            UndoScene.Open("house.ldr", out _);
            // An unlink recorded without its part: replaying it throws.
            History.addAction(new UnlinkSubmodelAction());

            // Replaying this action throws, and the manager is expected to drop it instead of
            // leaving either history holding it.
            History.Undo();

            Assert.True(History.IsEmpty_Undo);
            Assert.True(History.IsEmpty_Redo);
        }

        [Fact]
        public void EachOpenFileHasItsOwnHistory()
        {
            UndoScene.Open("house.ldr", out var studio);
            var house = studio.LoadedFile;
            Record(new RenameRenameableAction(new IRenameable[] { new ReferenceImage() }, "x"));

            // Opening another file switches to that file's empty history, and reopening the house
            // file brings its recorded rename back.
            studio.openModelByPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(house.FilePath), "castle.mpd"));
            Assert.True(History.IsEmpty_Undo);

            studio.openModelByLDrawFile(house);
            Assert.False(History.IsEmpty_Undo);
        }

        [Fact]
        public void AddingAndRemovingReferenceImagesIsUndoneAndRedone()
        {
            var container = UndoScene.Open("house.ldr", out var studio);
            var service = container.Resolve<IReferenceImageService>();
            var image = new ReferenceImage { ImageName = "front.png" };

            // UndoType.NewAction makes the service record the change as a new action.
            service.AddReferenceImage(image, UndoType.NewAction);
            Assert.Same(image, Assert.Single(service.GetLoadedFileReferenceImages()));
            History.Undo();
            Assert.Empty(service.GetLoadedFileReferenceImages());
            History.Redo();
            Assert.Single(service.GetLoadedFileReferenceImages());

            service.RemoveReferenceImages(new[] { image }, UndoType.NewAction);
            History.Undo();
            // Undoing the removal puts the image back into the loaded file's reference images.
            Assert.Same(image, Assert.Single(studio.LoadedFile.ReferenceImages));
        }

        [Fact]
        public void ReferenceImageOpacityAndOverlayChangesAreUndonePerImage()
        {
            var container = UndoScene.Open("house.ldr", out _);
            var service = container.Resolve<IReferenceImageService>();
            var faint = new ReferenceImage { Opacity = 0.2f };
            var solid = new ReferenceImage { Opacity = 1f, IsOverlay = true };

            Assert.True(service.SetReferenceImageOpacity(new[] { faint, solid }, 0.5f, UndoType.NewAction));
            Assert.True(service.SetReferenceImageOverlay(new[] { faint, solid }, true, UndoType.NewAction));
            // Both images are already overlays, so the call returns false and records nothing; the
            // next Undo therefore reverts the real overlay change.
            Assert.False(service.SetReferenceImageOverlay(new[] { faint, solid }, true, UndoType.NewAction));

            History.Undo();
            Assert.False(faint.IsOverlay);
            // Each image gets back its own earlier overlay state and, after the second undo, its
            // own opacity.
            Assert.True(solid.IsOverlay);
            History.Undo();
            Assert.Equal(new[] { 0.2f, 1f }, new[] { faint.Opacity, solid.Opacity });
        }

        [Fact]
        public void SwappingOnePartForAnotherIsUndoneAndRedone()
        {
            UndoScene.Open("house.ldr", out var studio);
            var step = studio.LoadedFile.ActiveModel.Steps[0];
            var original = step.SubParts.Single();
            // The replacement is a copy of the original part with a different colour code.
            var replacement = new LDrawPart(original) { ColorCode = 1 };

            var swap = new OneToOnePartSwapUndo();
            swap.AddSwapedPart(original, replacement);
            // Record applies the swap through its redo, so the step holds the replacement from
            // then on.
            Record(swap);
            Assert.Same(replacement, step.SubParts.Single());

            History.Undo();
            Assert.Same(original, step.SubParts.Single());
            History.Redo();
            Assert.Same(replacement, step.SubParts.Single());
        }

        [Fact]
        public void SwappingOnePartForSeveralIsUndoneAndRedone()
        {
            UndoScene.Open("house.ldr", out var studio);
            var step = studio.LoadedFile.ActiveModel.Steps[0];
            var original = step.SubParts.Single();
            var replacements = new List<LDrawPart> { new LDrawPart(original), new LDrawPart(original) };

            var swap = new OneToManyPartSwapUndo();
            swap.AddSwapedPart(original, replacements);
            Record(swap);
            Assert.Equal(2, step.SubParts.Count());

            History.Undo();
            Assert.Same(original, step.SubParts.Single());
            History.Redo();
            // Both sides are sorted by hash code, so the comparison does not depend on the order
            // the parts came back in.
            Assert.Equal(replacements.OrderBy(p => p.GetHashCode()), step.SubParts.OrderBy(p => p.GetHashCode()));
        }
    }
}
