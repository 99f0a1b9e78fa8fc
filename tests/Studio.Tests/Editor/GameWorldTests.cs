/*
 * Drives the editor scene frame by frame to check how files open, load, move, abort and close.
 * Each test loads a scene and resolves services from its Zenject container. It then starts an
 * action and runs frames until a condition or task completes. Finished loads are counted through
 * FileFullyLoadedSignal subscriptions, and GameWorld.Current's part-to-drawable map shows what was
 * built in the scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Services;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests.Editor
{
    public class GameWorldTests
    {
        [Fact]
        public void AFileGivenOnTheCommandLineOpensInTheEditorWithItsPartsAddedOverFrames()
        {
            // The LDraw scene is loaded first to get the root folder the models sit under.
            LDraw.LDrawScene.Load(out var root);
            var path = Path.Combine(root, "models", "house.ldr");
            // The file list is written into the parsed arguments before the build-mode scene
            // loads, so the start finds the path there.
            StudioLauncherLib.parseArguments()["files"] = new List<string> { path };
            var container = EditorScene.LoadBuildMode();
            var loaded = 0;
            container.Resolve<SignalBus>().Subscribe<FileFullyLoadedSignal>(() => loaded++);

            var studio = container.Resolve<BLStudio>();
            // The start opens an empty model, then the file.
            EditorScene.RunFramesUntil(() => loaded == 2);

            Assert.Equal(path, studio.LoadedFile.FilePath);
            // Three drawables are expected for house.ldr. A null ProgressBox.current means no
            // progress box is left open once loading has finished.
            Assert.Equal(3, GameWorld.Current.LDrawPartToDrawableElementDic.Count);
            Assert.Null(ProgressBox.current);
        }

        [Fact]
        public void MovingAndTurningTheSelectionMovesItsObjects()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var loaded = 0;
            container.Resolve<SignalBus>().Subscribe<FileFullyLoadedSignal>(() => loaded++);
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            // Runs frames until the first load signal. The parts of step 1 are then selected as
            // one group.
            EditorScene.RunFramesUntil(() => loaded > 0);
            var parts = studio.LoadedFile.ActiveModel.Steps[1].SubParts.ToList();
            var selection = container.Resolve<SelectionManager>();
            selection.clearSelection();
            selection.addToSelection(parts);
            var wrapper = container.Resolve<BLStudioWrapper>();

            // The move puts parts[0] at (60, 0, -10) and carries the rest of the selection with
            // it. The same point is passed to the half turn, so parts[0], standing on it, is
            // expected to stay there.
            wrapper.translateSelectingBricks(parts[0], new Vector3(60, 0, -10), false, true);
            wrapper.rotateBricks(parts, Vector3.up, 180, new Vector3(60, 0, -10), false, true);

            Assert.Equal(new Vector3(60, 0, -10), parts[0].Position);
            // A half turn about the vertical axis keeps y and mirrors x and z about that point: a
            // part left at (20, -24, 0) by the move would go to (120 - 20, -24, -20 - 0) = (100,
            // -24, -20). The local position is compared within a small tolerance because the turn
            // is done in floats.
            var second = GameWorld.Current.LDrawPartToDrawableElementDic[parts[1]].transform.localPosition;
            Assert.True((new Vector3(100, -24, -20) - second).magnitude < 0.001f, second.ToString());
        }

        [Fact]
        public void ANewEmptyModelIsFullyLoadedAtOnce()
        {
            var container = EditorScene.Load(out _);
            var loaded = 0;
            container.Resolve<SignalBus>().Subscribe<FileFullyLoadedSignal>(() => loaded++);

            // Done once the scene has loaded it, so what follows (a set import) finds it in place.
            HostScene.RunFramesUntilDone(container.Resolve<BLStudio>().newEmptyModel());

            // Exactly one load signal is counted by the time the task finishes, with no drawables
            // and a single tab.
            Assert.Equal(1, loaded);
            Assert.Empty(GameWorld.Current.LDrawPartToDrawableElementDic);
            Assert.Single(container.Resolve<TabbarManager>().OpenedLDrawFileList);
        }

        [Fact]
        public void AbortingALoadRollsTheOpeningFileBack()
        {
            var container = EditorScene.Load(out var root);
            var studio = container.Resolve<BLStudio>();
            var closed = 0;
            container.Resolve<SignalBus>().Subscribe<AllFilesClosedSignal>(() => closed++);

            studio.openModelByPath(Path.Combine(root, "models", "castle.mpd"));
            // Frames run until the progress box exists and offers to abort, so the abort lands
            // while castle.mpd is still loading.
            EditorScene.RunFramesUntil(() => ProgressBox.current != null && ProgressBox.current.IsAbortable);
            ProgressBox.current.Abort();
            // One more frame lets the rollback take effect before the checks.
            UnityEngine.PlayerLoopStandIn.RunFrame();

            Assert.Null(studio.LoadedFile);
            Assert.Empty(container.Resolve<TabbarManager>().OpenedLDrawFileList);
            Assert.Empty(GameWorld.Current.LDrawPartToDrawableElementDic);
            // The rollback leaves no loaded file, no tabs and no drawables, and raises
            // AllFilesClosedSignal once.
            Assert.Equal(1, closed);
        }

        [Fact]
        public void QueuedFilesOpenOneAfterAnother()
        {
            var container = EditorScene.Load(out var root);
            var queue = container.Resolve<IQueuedFileOpenService>();
            queue.Enqueue(Path.Combine(root, "models", "house.ldr"), false);
            // The second argument is true only for castle.mpd. That file opens last and becomes
            // the loaded file, so IsModified is expected to be true, and the tabs follow the
            // enqueue order.
            queue.Enqueue(Path.Combine(root, "models", "castle.mpd"), true);

            queue.StartProcessingQueue();
            // StartProcessingQueue begins the opens, and the wait task ends once every file queued
            // so far is open.
            HostScene.RunFramesUntilDone(queue.WaitForAllCurrentFilesToBeOpenedAsync());

            var files = container.Resolve<TabbarManager>().OpenedLDrawFileList;
            Assert.Equal(new[] { "house.ldr", "castle.mpd" }, files.Select(f => Path.GetFileName(f.FilePath)));
            Assert.True(container.Resolve<BLStudio>().LoadedFile.IsModified);
        }

        [Fact]
        public void AQuitFromOutsideGoesThroughTheExitRoutineAndClearsTheRecoveryCopies()
        {
            var container = EditorScene.Load(out _);
            var autoSave = StudioPathInfoManager.Instance.AutoSaveModelDirectory;
            // The autosave folder may not exist yet, so it is created before a recovery copy is
            // written into it.
            Directory.CreateDirectory(autoSave);
            File.WriteAllText(Path.Combine(autoSave, "recovered.ldr"), "0 Recovered\n");

            UnityEngine.Application.Quit();
            // Up to 50 frames let the quit run its exit routine, which is expected to delete every
            // .ldr file left in the autosave folder.
            UnityEngine.PlayerLoopStandIn.Run(maxFrames: 50);

            Assert.Empty(Directory.GetFiles(autoSave, "*.ldr"));
        }

        [Fact]
        public void ClosingTheWindowRunsTheExitRoutineSoTheNextStartFindsACleanQuitAndTheSettingKept()
        {
            var container = EditorScene.Load(out _);
            var preferences = container.Resolve<global::Preferences>();
            preferences.BLStudioConfig.SelectionMode = SelectionModeType.Rotate;

            // The frames run out as the user closes the window; the engine then asks the program to quit.
            UnityEngine.PlayerLoopStandIn.Run(maxFrames: 1);

            // LoadAll reads the preferences back from storage. The checks therefore see what the
            // exit routine saved: no crash flag, and the Rotate selection mode set before the
            // close.
            preferences.LoadAll();
            Assert.False(preferences.BLStudioConfig.IsCrashed);
            Assert.Equal(SelectionModeType.Rotate, preferences.BLStudioConfig.SelectionMode);
        }
    }
}
