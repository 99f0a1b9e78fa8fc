/*
 * Opens the instruction maker over the scene's model and drives it as a user would. Each test
 * rebinds a key with UpdateShortcut, then Press holds the modifiers through Input.SetKey, queues a
 * KeyDown event and runs a single frame, so the key goes through the shortcut manager's tables.
 * StepEditor opens the maker through MenuHandler.HandleInstMaker and sets the step editor's
 * current step. SavedAsIo builds on StepEditor to give an .io file with a known older write time.
 * The checks cover camera commands, step reordering, moving parts with undo, selection tools, Mac
 * menu commands, saving and preview sizes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InstructionMaker;
using Script.UndoRedo.InstMaker;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests.Instructions
{
    public class InstructionMakerTests
    {
        /// <summary>
        /// The instruction maker opened by the build mode's command over the wagon, in its step editor
        /// at the step that places the two wheels, for a user who does not open the home screen on start.
        /// </summary>
        private static DiContainer StepEditor(out LDrawFile file, out GameObject maker)
        {
            var container = InstructionScene.Load(out file, false);
            MenuHandler.Current.HandleInstMaker();
            // One frame lets the maker come up before its Current instances are read.
            PlayerLoopStandIn.RunFrame();
            maker = InstructionModeUIManager.Current.gameObject;
            Ins_StepEditor.Current.CurrentStep = file.SubModels[0].Steps[1];
            return container;
        }

        [Fact]
        public void TheInstMakerShortcutOpensTheInstructionMakerOnTheOpenModelsFirstStepAndDGoesToTheNext()
        {
            InstructionScene.Load(out var file, false);
            // The user binds Shift+Ctrl+I to the command, which the shortcut editor lists.
            var shortcuts = KeyboardShortCutManager.current;
            Assert.Contains(KeyboardShortcutItemT.InstMaker, shortcuts.FamilyNameToCustomShortcutItemListDic["Toolbar"]);
            // The table is copied with one entry added, so UpdateShortcut receives all the
            // existing bindings as well as the new one.
            shortcuts.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(shortcuts.KeyStringToShortcutItemDic) { ["shift+ctrl+i"] = KeyboardShortcutItemT.InstMaker });

            Press(KeyCode.I, KeyCode.LeftShift, KeyCode.LeftControl);

            Assert.Equal(InstructionModeUIManager.ModeT.StepEditor, InstructionModeUIManager.Current.Mode);
            Assert.NotNull(Ins_MenuHandler.Current);
            // Once the maker is open, Ins_MenuHandler has taken over and the build mode's
            // MenuHandler is gone.
            Assert.Null(MenuHandler.Current);
            Assert.Equal(5, Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count);
            // The page card list must be the very list that InsData holds, not a copy.
            Assert.Same(file.InsData.PageDataList, Ins_PageDesign_PageCardList.Current.m_pageCardMetaList);
            // The step editor opens at the model's first step; D goes to the next.
            Assert.Same(file.MainModel.Steps[0], Ins_StepEditor.Current.CurrentStep);
            Press(KeyCode.D);
            Assert.Same(file.MainModel.Steps[1], Ins_StepEditor.Current.CurrentStep);
        }

        private static void Press(KeyCode key, params KeyCode[] held)
        {
            // The modifiers are held before the event is queued, and the finally releases them, so
            // a failing frame cannot leave keys down for later tests.
            foreach (var modifier in held)
            {
                Input.SetKey(modifier, true);
            }
            try
            {
                // Only a KeyDown is queued, and one frame handles it.
                Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = key });
                PlayerLoopStandIn.RunFrame();
            }
            finally
            {
                foreach (var modifier in held)
                {
                    Input.SetKey(modifier, false);
                }
            }
        }

        [Fact]
        public void SetAsOriginInTheStepEditorPointsItsViewAtThePointLastHit()
        {
            StepEditor(out _, out _);
            var shortcuts = Ins_KeyboardShortCutManager.current;
            shortcuts.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(shortcuts.KeyStringToShortcutItemDic) { ["o"] = KeyboardShortcutItemT.etc_SetAsOrigin });
            // The hit position is set directly, standing in for a pointer hit in the viewport.
            Ins_StepEditor_Viewport.Current.ViewportBrickControl.LastHittedPos = new Vector3(20, -24, 40);

            Press(KeyCode.O);

            var camera = Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl.transform;
            // The cross product of the direction to the point with camera.forward is near zero
            // only when the point lies on the camera's forward line.
            Assert.True(Vector3.Cross(new Vector3(20, -24, 40) - camera.position, camera.forward).magnitude < 0.001f);
        }

        [Fact]
        public void ZoomToFitInTheStepEditorBringsTheWholeModelIntoItsView()
        {
            StepEditor(out var file, out _);
            var shortcuts = Ins_KeyboardShortCutManager.current;
            shortcuts.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(shortcuts.KeyStringToShortcutItemDic) { ["z"] = KeyboardShortcutItemT.etc_ZoomToFit });

            Press(KeyCode.Z);

            var camera = Ins_StepEditor_Viewport.Current.ViewportCameraRig.RaycastCamera;
            var bounds = file.MainModel.Bounds;
            // Two opposite corners and two mixed corners of the model's bounds. Each must be in
            // front of the camera (z > 0) and inside its pixel rectangle.
            foreach (var corner in new[] { bounds.min, bounds.max, new Vector3(bounds.min.x, bounds.max.y, bounds.min.z), new Vector3(bounds.max.x, bounds.min.y, bounds.max.z) })
            {
                var point = camera.WorldToScreenPoint(corner);
                Assert.True(point.z > 0 && camera.pixelRect.Contains(point), $"{corner} is out of the view at {point}");
            }
        }

        [Fact]
        public void MoveStepToFirstPutsTheShownStepFirstAndNothingGoesBeforeTheFirst()
        {
            StepEditor(out var file, out _);
            var steps = file.MainModel.Steps;
            var wheels = steps[1];
            var shortcuts = Ins_KeyboardShortCutManager.current;
            shortcuts.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(shortcuts.KeyStringToShortcutItemDic) { ["f"] = KeyboardShortcutItemT.stepEditor_MoveToFirstStep });
            // Cleared so that the assertion shows the move itself marks the file modified.
            file.IsModified = false;

            Press(KeyCode.F);
            // steps is the live list, so steps[1] and steps[2] are read after the move. Only the
            // first position is pinned to the captured wheel step, and the array fixes the length
            // at three.
            Assert.Equal(new[] { wheels, steps[1], steps[2] }, steps.ToArray());
            Assert.True(file.IsModified);
            // The file is written with CRLF line ends. The first type-1 line of the written file
            // must now start with colour 16 at x -40, y 24.
            Assert.StartsWith("1 16 -40.000000 24.000000", file.Write().Split("\r\n").First(l => l.StartsWith("1 ")));

            // Ctrl+A moves the shown step one up: it is first already.
            var order = steps.ToArray();
            Press(KeyCode.A, KeyCode.LeftControl);
            Assert.Equal(order, steps.ToArray());
        }

        [Fact]
        public void TheSelectedPartMovesToThePreviousStepAndUndoPutsItBack()
        {
            StepEditor(out var file, out _);
            var steps = file.MainModel.Steps;
            var wheel = steps[1].SubParts.First();
            // Exactly one of the two wheels is selected before the move.
            SelectionManager.Instance.addToSelection(new[] { wheel });

            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
            Assert.Same(steps[0], wheel.ParentStep);
            Assert.True(file.IsModified);

            UndoRedoManager.Instance.Undo();
            Assert.Same(steps[1], wheel.ParentStep);
            // After undo, the wheel is back, and its original step holds both wheels again.
            Assert.Equal(2, steps[1].SubParts.Count());
        }

        [Fact]
        public void TheOpenedModelHasItsInstructionWithOnePageAStep()
        {
            var container = InstructionScene.Load(out var file);

            Assert.Equal(5, file.InsData.PageDataList.Count);
            // The step table that the file's opening rebuilt knows the pages' steps.
            var service = container.Resolve<IStepItemDataService>();
            // Step 4 of the table must resolve to the object held in the fifth page's first slot.
            Assert.Same(file.InsData.PageDataList[4].SlotDataList[0].StepItemData, service.GetStepItemData(service.SerializedStepList[4]));
        }

        [Fact]
        public void TheSelectToolsPopupSetsTheModeAndInvertsTheSelectionInTheStep()
        {
            StepEditor(out var file, out var maker);
            var tool = new GameObject("Select");
            tool.AddComponent<SBButton>();
            var popup = tool.AddComponent<SBPopupListRoot>();
            tool.AddComponent<Ins_ToolBar_Select>().targetIcon = new GameObject("Icon").AddComponent<UISprite>();
            // One frame lets the select tool set itself up with its button, popup and icon in
            // place.
            PlayerLoopStandIn.RunFrame();
            var item = new GameObject("Item").AddComponent<SBMenuItem>();

            // The same menu item is reused, and only its text changes between picks, because the
            // popup acts on OriginalText.
            item.OriginalText = "By Color";
            popup.Select(item);
            var wheels = file.SubModels[0].Steps[1].SubParts.ToList();
            SelectionManager.Instance.addToSelection(new[] { wheels[0] });
            item.OriginalText = "Invert Selection";
            popup.Select(item);

            Assert.Equal(SelectionModeType.Color, global::Preferences.Instance.BLStudioConfig.Ins_SelectionMode);
            Assert.Equal("select-color-14px", tool.GetComponent<Ins_ToolBar_Select>().targetIcon.spriteName);
            // Inverting within the step leaves only the wheel that was not selected.
            Assert.Equal(new[] { wheels[1] }, SelectionManager.Instance.SelectingList);
        }

        [Fact]
        public void AMacMenuBarPickReachesItsCommandAndAMalformedOneIsDropped()
        {
            StepEditor(out _, out var maker);
            var inspector = maker.GetComponent<Ins_PageDesign_Properties>();
            var menuBar = maker.GetComponent<Ins_MenubarForMac>();
            // handleCommand is private and takes the raw menu pick string, made of a path and a
            // value separated by colons.
            var handleCommand = typeof(Ins_MenubarForMac).GetMethod("handleCommand", BindingFlags.NonPublic | BindingFlags.Instance);

            handleCommand.Invoke(menuBar, new object[] { "Select:View\nHide Inspector:0" });
            Assert.True(inspector.IsHide);
            // A colon in the path makes four parts: the pick is dropped.
            handleCommand.Invoke(menuBar, new object[] { "Select:View\nHide: Inspector:0" });
            Assert.True(inspector.IsHide);
        }

        [Fact]
        public void UndoingAPartDummyUpdateMarksTheFileModified()
        {
            StepEditor(out var file, out _);
            // The action is recorded without being applied, so the undo below is what changes the
            // file.
            UndoRedoManager.Instance.addAction(new Ins_PageDesign_UpdatePartDummyAction(file.SubModels[0].Steps[1].SubParts.First()));
            file.IsModified = false;

            UndoRedoManager.Instance.Undo();

            Assert.True(file.IsModified);
            // Undo must move the action onto the redo stack.
            Assert.False(UndoRedoManager.Instance.IsEmpty_Redo);
        }

        [Fact]
        public void ShiftCtrlVInvertsTheSelectionThroughTheMenuHandler()
        {
            StepEditor(out var file, out _);
            var wheels = file.SubModels[0].Steps[1].SubParts.ToList();
            SelectionManager.Instance.addToSelection(new[] { wheels[1] });

            Press(KeyCode.V, KeyCode.LeftShift, KeyCode.LeftControl);

            Assert.Equal(new[] { wheels[0] }, SelectionManager.Instance.SelectingList);
        }

        [Fact]
        public void CtrlSInTheInstructionMakerWritesTheIoWithItsInstruction()
        {
            var io = SavedAsIo(out var before);

            Press(KeyCode.S, KeyCode.LeftControl);

            // A newer write time than the one set an hour back means the file was rewritten in
            // place.
            Assert.True(System.IO.File.GetLastWriteTimeUtc(io) > before, "Ctrl+S did not save in place");
            using var zip = Ionic.Zip.ZipFile.Read(io);
            Assert.True(zip.ContainsEntry("model.ins"));
        }

        [Fact]
        public void CtrlSInATextBoxOfTheInstructionMakerStillWritesTheIo()
        {
            var io = SavedAsIo(out var before);
            // A focused UIInput stands for a text box that has focus. The finally clears it so
            // later tests do not start with a focused box.
            UICamera.selectedObject = new GameObject("Name").AddComponent<UIInput>().gameObject;
            try
            {
                Press(KeyCode.S, KeyCode.LeftControl);
            }
            finally
            {
                // Reset even when the key press throws.
                UICamera.selectedObject = null;
            }

            Assert.True(System.IO.File.GetLastWriteTimeUtc(io) > before, "Ctrl+S in a text box did not save in place");
        }

        /// <summary>
        /// The wagon, saved as an .io once (its time set an hour back), open in the instruction maker.
        /// </summary>
        private static string SavedAsIo(out System.DateTime before)
        {
            var container = StepEditor(out var file, out _);
            // Same directory and name as the model, with the .io extension.
            var io = System.IO.Path.ChangeExtension(file.FilePath, ".io");
            container.Resolve<BLStudioWrapper>().saveModelToLocalFileSystem(io);
            before = System.DateTime.UtcNow.AddHours(-1);
            // The write time is moved an hour back so that a save within the same second still
            // shows as newer.
            System.IO.File.SetLastWriteTimeUtc(io, before);
            return io;
        }

        [Fact]
        public void APartsPreviewOnThePageGrowsWithItsScale()
        {
            StepEditor(out var file, out _);
            var box = file.SubModels[0].Steps[0].SubParts.First();

            var size = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(box, 1f);

            Assert.True(size.x > 0 && size.y > 0);
            // Doubling the scale must double the preview's height, to three decimal places.
            Assert.Equal(2 * size.y, Ins_StyleHelper.PreviewTexture.CalculateTextureSize(box, 2f).y, 3);
        }
    }
}
