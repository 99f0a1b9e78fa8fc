/*
 * Tests the upload dialog for My Models against BackendStandIn, a local backend whose stored
 * models the tests inspect. Each test starts the backend, loads an editor scene and usually signs
 * in. It then opens a model and waits for it to load fully, opens the dialog through its factory
 * and presses buttons by running their onClick delegates. Results are read from three places: the
 * dialog's events, the SignalBus success and failure signals, and the analytics service's Reports
 * list. Frames are pumped by hand because the dialog, the upload and the notices advance only as
 * frames run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Studio.DataModel.BackendData;
using Studio.Application.Signals;
using Studio.Tests.BFF;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests.Convert
{
    /// <summary>
    /// The loaded model uploaded to My Models through the build-mode scene's dialog.
    /// </summary>
    public class UploadToMyModelsTests
    {
        [Fact]
        public void TheDialogUploadsTheLoadedModelUnderTheNameGiven()
        {
            using var backend = BackendStandIn.Start();
            var container = EditorScene.Load(out var root);
            // Signing in as testbuilder makes the backend store the model under UserId 1001, as
            // checked below.
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            Open(container, Path.Combine(root, "models", "castle.mpd"));
            var signals = new List<object>();
            // Subscribing before the upload starts is needed to catch its single success signal.
            container.Resolve<SignalBus>().Subscribe<UploadToMyModelsSucceededSignal>(signals.Add);
            (string Name, string Url)? uploaded = null;

            var dialog = OpenDialog(container);
            dialog.OnSuccessUpload += (name, url) => uploaded = (name, url);
            // The text put into NameInput is the name both the callback and the backend receive.
            dialog.transform.Find("Panel/NameInput").GetComponent<UIInput>().value = "Castle";
            Click(dialog.transform, "Panel/Upload");
            // The success callback sets uploaded, so frames run until the dialog reports success.
            EditorScene.RunFramesUntil(() => uploaded != null);

            Assert.Equal(("Castle", "https://www.maker.example/v3/studio/design.page?id=1"), uploaded.Value);
            var model = Assert.Single(backend.Models);
            Assert.Equal(("1001", "Castle"), (model.UserId, model.Name));
            // The file's LDraw text, with its sub-model.
            Assert.Contains("0 FILE tower.ldr", System.Text.Encoding.UTF8.GetString(model.File));
            // Exactly one success signal for one upload.
            Assert.Single(signals);
            // The tracking reports the upload, then how the model's bricks compare with their cheapest colours.
            var reports = container.Resolve<Script.PriviNex.Analytics.StudioAnalyticsService>().Reports;
            Assert.Contains("UploadMoc: succeeded", reports);
            Assert.Contains(reports, r => r.StartsWith("CheapestColor: "));
        }

        [Fact]
        public void PressingUploadTwiceUploadsOnceWithoutAFailure()
        {
            using var backend = BackendStandIn.Start();
            var container = EditorScene.Load(out var root);
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            Open(container, Path.Combine(root, "models", "castle.mpd"));

            // The second press replaces the first upload, which ends quietly.
            var failures = Upload(container, 2);

            // No failure signal, no error notice and one stored model show that the replaced
            // upload raised nothing.
            Assert.Empty(failures);
            Assert.Null(UnityEngine.Object.FindObjectOfType<OkayWindow>());
            Assert.Single(backend.Models);
        }

        [Fact]
        public void AnUploadSucceedsWhenTheCheapestColourHasNoFreshPrice()
        {
            using var backend = BackendStandIn.Start();
            // The house's red box (BL colour 5) is priced; its cheapest colour, black (11), has a price two days old.
            var colors = new[]
            {
                new BrickColorInfo { ColorId = 5, PriceInfo = new BrickPriceInfo { Currency = "USD", Price = 0.3, LastUpdatedTime = DateTime.Now } },
                new BrickColorInfo { ColorId = 11, PriceInfo = new BrickPriceInfo { Currency = "USD", Price = 0.1, LastUpdatedTime = DateTime.Now.AddDays(-2) } }
            };
            // Only black's price is stale; the meta entry itself is fresh.
            var meta = new BrickMetaInfo { Weight = 1, AvailableColors = colors, LastUpdatedTime = DateTime.Now };
            // The setup callback writes both the index file, keyed by bx4, and bx4's own cache
            // file under the root before the palette scene starts.
            var first = Palettes.PaletteScene.Load(out var root, r =>
            {
                Palettes.PaletteScene.Write(r, "cache/AppData/BLBrickMetaInfoV2/BLBrickMetaInfo.dat",
                    JsonConvert.SerializeObject(new Dictionary<string, BrickMetaInfo> { ["bx4"] = meta }));
                Palettes.PaletteScene.Write(r, "cache/AppData/BLBrickMetaInfoV2/bx4", JsonConvert.SerializeObject(meta));
            });
            // Loading all meta info in the first scene fills the cached prices before the
            // build-mode editor opens.
            HostScene.RunFramesUntilDone(first.Resolve<BLBrickMetaInfoManager>().LoadAllMetaInfoAsync());
            // Build mode gives no root of its own, so the house path below uses the palette
            // scene's root.
            var container = EditorScene.LoadBuildMode();
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            Open(container, Path.Combine(root, "models", "house.ldr"));

            var failures = Upload(container, 1);

            Assert.Empty(failures);
            var reports = container.Resolve<Script.PriviNex.Analytics.StudioAnalyticsService>().Reports;
            // The stale price must not turn the upload into a failure, and the cheapest-colour
            // report is still made.
            Assert.DoesNotContain("UploadMoc: failed", reports);
            Assert.Contains(reports, r => r.StartsWith("CheapestColor: "));
        }

        [Fact]
        public void AFailedUploadShowsTheErrorAndReportsTheFailure()
        {
            using var backend = BackendStandIn.Start();
            // There is no SignIn here, so the upload runs as a guest.
            var container = EditorScene.Load(out var root);
            Open(container, Path.Combine(root, "models", "castle.mpd"));
            var signals = new List<object>();
            container.Resolve<SignalBus>().Subscribe<UploadToMyModelsFailedSignal>(signals.Add);
            var failed = false;

            // A guest may not upload: the backend refuses the upload form.
            var dialog = OpenDialog(container);
            dialog.OnFail += () => failed = true;
            Click(dialog.transform, "Panel/Upload");
            OkayWindow notice = null;
            // The assignment inside the predicate keeps the OkayWindow found; frames run until it
            // exists.
            EditorScene.RunFramesUntil(() => (notice = UnityEngine.Object.FindObjectOfType<OkayWindow>()) != null);
            // One more frame runs before Okay is pressed, as OpenDialog does after creating the
            // dialog.
            PlayerLoopStandIn.RunFrame();
            Click(notice.transform, "Panel/Okay");

            // The failure shows in every channel: the dialog's OnFail, one failure signal, nothing
            // stored and the analytics report.
            Assert.True(failed);
            Assert.Single(signals);
            Assert.Empty(backend.Models);
            Assert.Contains("UploadMoc: failed", container.Resolve<Script.PriviNex.Analytics.StudioAnalyticsService>().Reports);
        }

        private static LDrawFile Open(DiContainer container, string path)
        {
            var studio = container.Resolve<BLStudio>();
            // openModelByPath starts the load, and frames are pumped until the active model's
            // parts have finished loading.
            studio.openModelByPath(path);
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoaded);
            return studio.LoadedFile;
        }

        /// <summary>
        /// Presses Upload the times given and waits until the upload succeeds or fails; returns the failures.
        /// </summary>
        private static List<object> Upload(DiContainer container, int presses)
        {
            var failures = new List<object>();
            // Subscribing before any press catches a failure from whichever press raises it.
            container.Resolve<SignalBus>().Subscribe<UploadToMyModelsFailedSignal>(failures.Add);
            var uploaded = false;
            var dialog = OpenDialog(container);
            // The name and URL arguments are discarded; only the fact of success matters here.
            dialog.OnSuccessUpload += (_, _) => uploaded = true;
            for (var i = 0; i < presses; i++)
                Click(dialog.transform, "Panel/Upload");
            // Returns at the first success or the first failure, so with several presses it does
            // not wait for every press.
            EditorScene.RunFramesUntil(() => uploaded || failures.Count > 0);
            return failures;
        }

        private static UploadToMyModelsDialog OpenDialog(DiContainer container)
        {
            // One frame runs after Create before the caller looks up the dialog's children.
            var dialog = container.Resolve<UploadToMyModelsDialog_Factory>().Create();
            PlayerLoopStandIn.RunFrame();
            return dialog;
        }

        /// <summary>
        /// Presses the button as its click does (the scene's other popups do not filter it out).
        /// </summary>
        private static void Click(Transform window, string path)
        {
            // Running the onClick delegates directly skips the UI camera's input path, so the
            // press is not blocked by other open popups.
            EventDelegate.Execute(window.Find(path).GetComponent<UIButton>().onClick);
        }
    }
}
