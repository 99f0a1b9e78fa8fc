/*
 * Runs the whole application start against the servers from BackendStandIn and UpdateStandIn. Each
 * test builds a StartupScene, clicks through the consent and notification dialogs, and checks what
 * the start leaves behind. That covers analytics consent, notification order and dismissal, update
 * offers and the patcher launch. It also covers data updates, new parts, the patch zip and a start
 * with the servers down. Passing an earlier scene's Root to a new StartupScene starts again in the
 * same folder, which is how the later-run tests see stored state.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using Script.Preference;
using Studio.Tests.BFF;
using Studio.Tests.LDraw;
using Studio.Tests.Updates;
using UnityEngine.UIElements;
using Xunit;
using StudioPath = Script.Supports.StudioPath;

namespace Studio.Tests.Startup
{
    public class StartupSequenceTests
    {
        [Fact]
        public void FirstRunAsksForConsentAndHonoursTheAnswer()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            // consentAnswered: false makes the scene start as if no analytics answer had been
            // given, so the consent dialog comes first.
            var scene = new StartupScene(consentAnswered: false);

            scene.Click("AcceptButton");
            scene.ConfirmNotificationsUntilBuildScene();

            var preferences = scene.Container.Resolve<IUnityAnalyticsPreferences>();
            Assert.True(preferences.HasDisplayedOptInDialog.Value);
            Assert.True(preferences.IsOptedIn.Value);
            Assert.True(((Unity.Services.Analytics.AnalyticsService)Unity.Services.Analytics.AnalyticsService.Instance).IsCollecting);
        }

        [Fact]
        public void LaterRunDoesNotAskAgain()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            var first = new StartupScene(consentAnswered: false);
            first.Click("DeclineButton");
            first.ConfirmNotificationsUntilBuildScene();

            var later = new StartupScene(first.Root, consentAnswered: false);
            // ConfirmButton showing up means the start is past the point where consent would be
            // asked, so the missing AcceptButton below shows it was not asked.
            later.RunUntil(() => later.Find<Button>("ConfirmButton") != null);

            Assert.Null(later.Find<Button>("AcceptButton"));
            Assert.False(later.Container.Resolve<IUnityAnalyticsPreferences>().IsOptedIn.Value);
        }

        [Fact]
        public void CriticalNotificationsComeOneByOneAndDismissedOnesStayAway()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            var first = new StartupScene();
            // The dismiss toggle belongs to the first notification; ticking it before confirming
            // keeps that notification away on the later start.
            first.RunUntil(() => first.Find<Toggle>("DismissToggle") != null);
            StartupScene.Click(first.Find<Toggle>("DismissToggle"));

            var titles = first.ConfirmNotificationsUntilBuildScene();
            var later = new StartupScene(first.Root);

            // Notifications come one at a time in this order; the later start shows only the one
            // that was not dismissed.
            Assert.Equal(new[] { "Planned maintenance", "Please update" }, titles);
            Assert.Equal(new[] { "Please update" }, later.ConfirmNotificationsUntilBuildScene());
        }

        [Fact]
        public void UpdateOnANotificationLaunchesThePatcher()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            // The callback writes a shell script as the patcher executable; it creates a file
            // named ran next to itself, which is how the test sees it was launched.
            var scene = new StartupScene(version: "2.0.0", beforeLoad: root =>
            {
                Directory.CreateDirectory(Path.Combine(root, "app", "Patcher"));
                File.WriteAllText(Path.Combine(root, "app", "Patcher", "Patcher"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/ran\"\n");
            });

            scene.Click("ConfirmButton");
            scene.Click("UpdateButton");

            scene.RunUntil(() => File.Exists(Path.Combine(scene.Root, "app", "Patcher", "ran")));
            // The scene never reaches build mode, so launching the patcher replaces going on with
            // the start.
            Assert.False(scene.InBuildScene);
        }

        [Fact]
        public void NewerVersionOnTheServerIsOfferedAndNotNowGoesOn()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            // Version 2.0.0 is older than what the update server offers, so an update window
            // appears after both notifications are confirmed.
            var scene = new StartupScene(version: "2.0.0");
            scene.Click("ConfirmButton");
            scene.Click("ConfirmButton");
            UpdateCancelWindow window = null;
            scene.RunUntil(() => (window = UnityEngine.Object.FindObjectOfType<UpdateCancelWindow>()) != null);
            // One more frame lets the window fill its label before the text is read.
            UnityEngine.PlayerLoopStandIn.RunFrame();

            Assert.StartsWith("Studio 2.1.0 has been released.", window.transform.Find("Panel/Msg").GetComponent<UILabel>().text);
            // Not now is clicked through UICamera.Notify, and the start must then carry on into
            // the build scene.
            UICamera.Notify(window.transform.Find("Panel/Not now").gameObject, "OnClick", null);
            scene.RunUntil(() => scene.InBuildScene);
        }

        [Fact]
        public void NewerRequiredVersionOnTheServerMustBeInstalled()
        {
            // The update data is copied to a random temp folder, so its version file can be
            // changed without affecting other tests.
            var data = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            LDrawScene.CopyDirectory(Path.Combine(System.AppContext.BaseDirectory, "UpdatesData"), data);
            // The second line marks 2.2.0 as required, which turns the not-now button into Exit.
            File.WriteAllText(Path.Combine(data, "Studio2.0", "version_Patch_OpenBeta.txt"), "2.1.0\n2.2.0 required\n");
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start(data);
            var scene = new StartupScene();
            scene.Click("ConfirmButton");
            scene.Click("ConfirmButton");
            UpdateCancelWindow window = null;
            scene.RunUntil(() => (window = UnityEngine.Object.FindObjectOfType<UpdateCancelWindow>()) != null);

            Assert.StartsWith("Studio 2.2.0 has been released and is required to run.", window.transform.Find("Panel/Msg").GetComponent<UILabel>().text);
            Assert.Equal("Exit", window.transform.Find("Panel/Not now/Label").GetComponent<UILabel>().text);
        }

        [Fact]
        public void DataUpdatesAreAppliedDuringTheStart()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            // A low local library version in version.txt makes the start fetch and apply the newer
            // data updates.
            var scene = new StartupScene(beforeLoad: root => File.WriteAllText(Path.Combine(root, "app", "ldraw", "version.txt"), "2000"));
            var newPartsUpdates = scene.Container.Resolve<StudioPath.NewPartsUpdatesDirectory>().Path;
            var contestPalettes = Path.Combine(scene.Container.Resolve<StudioPath.AppDataDirectory>().Path, "ContestPalette");
            var replaceInfo = StudioPathInfoManager.Instance.StudioReplaceInfoDirectory;

            scene.ConfirmNotificationsUntilBuildScene();

            Assert.True(File.Exists(Path.Combine(newPartsUpdates, "2002", "parts", "992002.dat")));
            Assert.True(File.Exists(Path.Combine(contestPalettes, "ContestInfo.txt")));
            Assert.True(File.Exists(Path.Combine(replaceInfo, "version.txt")));
        }

        [Fact]
        public void DownloadedNewPartsAreFoundAndListedInTheBuildSceneAndOutdatedOnesAreDroppedAtTheNextStart()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            var first = new StartupScene(beforeLoad: root => File.WriteAllText(Path.Combine(root, "app", "ldraw", "version.txt"), "2000"));
            first.ConfirmNotificationsUntilBuildScene();
            // After the first start the part from update 2001 is found inside that update's own
            // folder.
            Assert.EndsWith(Path.Combine("2001", "parts", "992001.dat"), LDrawPathLibrary.Instance.getPartPath("992001.dat"));
            // The newest update's new-parts list is the build scene's new-parts palette.
            var database = UnityEngine.Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<PaletteDataBase>();
            Assert.Contains(database.NewParts, database.Palettes);
            // Newest first: the part from update 2002 is listed before the one from 2001.
            Assert.Equal(new[] { "992002.dat", "992001.dat" }, database.NewParts.AllBucketItemList.Select(i => i.ModelFileName));

            // Raising the local version to 2001 makes that update outdated, so its part is dropped
            // at the next start while the one from 2002 stays.
            File.WriteAllText(Path.Combine(first.Root, "app", "ldraw", "version.txt"), "2001");
            var later = new StartupScene(first.Root);
            later.ConfirmNotificationsUntilBuildScene();

            Assert.Null(LDrawPathLibrary.Instance.getPartPath("992001.dat"));
            Assert.EndsWith(Path.Combine("2002", "parts", "992002.dat"), LDrawPathLibrary.Instance.getPartPath("992002.dat"));
        }

        [Fact]
        public void PatcherZipIsAppliedAtStartAndEntriesOutsideTheInstallFolderAreSkipped()
        {
            using var backend = BackendStandIn.Start();
            using var updates = UpdateStandIn.Start();
            var scene = new StartupScene(beforeLoad: root =>
            {
                Directory.CreateDirectory(Path.Combine(root, "data"));
                using var zip = new ZipFile();
                zip.AddEntry("bin/new.dll", "new");
                // This entry's path climbs out of the install folder; the start must skip it and
                // still extract the rest and delete the zip.
                zip.AddEntry("../outside.txt", "x");
                zip.Save(Path.Combine(root, "data", "PatcherUpdate.zip"));
            });

            scene.ConfirmNotificationsUntilBuildScene();

            Assert.Equal("new", File.ReadAllText(Path.Combine(scene.Root, "app", "bin", "new.dll")));
            Assert.False(File.Exists(Path.Combine(scene.Root, "outside.txt")));
            Assert.False(File.Exists(Path.Combine(scene.Root, "data", "PatcherUpdate.zip")));
        }

        [Fact]
        public void StartWithTheServersDownReportsItAndFinishesOnLocalData()
        {
            // Starting and disposing each server at once leaves them unreachable for this start.
            BackendStandIn.Start().Dispose();
            UpdateStandIn.Start().Dispose();
            var scene = new StartupScene();
            var titles = new System.Collections.Generic.List<string>();

            scene.RunUntil(() =>
            {
                // Each error dialog's title is collected and the dialog dismissed, so the start
                // can go on to the build scene on local data.
                if (scene.Find<Button>("OkayButton") is { } okay)
                {
                    titles.Add(okay.parent.Q<Label>("TitleLabel").text);
                    StartupScene.Click(okay);
                }

                return scene.InBuildScene;
            });

            // A connection kept open from an earlier start ends with a reset rather than a refusal: the backend error then.
            Assert.Contains(titles, title => title == "Connection Error" || title == "Backend Error");
        }
    }
}
