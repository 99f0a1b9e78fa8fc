/*
 * Exercises the parts, replace-list and contest-palette update services end to end. Each test
 * starts an update server over a data folder (the built UpdatesData, or a changed temp copy from
 * CopyOfServerData) and loads the first scene to get a container and a local root. It resolves a
 * service, drives its async calls through HostScene.RunFramesUntilDone, and checks the files left
 * under root/data. Calls that must follow one another sit in a local Run function, so one frame
 * loop runs them in order. The using declaration stops the server at the end of each test; the
 * server-down test never starts one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Supports;
using Studio.Application.Services.DataManagement;
using Studio.Application.Signals;
using Xunit;
using Zenject;

namespace Studio.Tests.Updates
{
    public class UpdateTests
    {
        [Fact]
        public void NewPartsAreDownloadedUnzippedAndListed()
        {
            using var server = UpdateStandIn.Start();
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var service = container.Resolve<IPartsUpdateService>();
            // Assigned inside Run and read only after RunFramesUntilDone returns; a null here
            // would mean Run never reached that line.
            List<PartsUpdateInfo> updates = null;
            List<PartsUpdateInfo> updatesAfterIndex = null;

            // Prepare lists what the server offers beyond the local state, Download fetches and
            // unpacks it, and RebuildIndex records it. The second Prepare proves nothing is left
            // to fetch once the index is rebuilt.
            async UniTask Run()
            {
                updates = await service.PrepareDownloadNewUpdatesAsync();
                Assert.True(await service.DownloadNewUpdatesAsync(updates));
                await service.RebuildIndexAsync();
                updatesAfterIndex = await service.PrepareDownloadNewUpdatesAsync();
            }

            // Pumps frames until the task completes, so the asserts below see its final state.
            HostScene.RunFramesUntilDone(Run());

            var updatesFolder = Path.Combine(root, "data", "NewParts", "Updates");
            // Both server versions come back in ascending order.
            Assert.Equal(new[] { 2001, 2002 }, updates.Select(u => u.VersionNo));
            Assert.True(service.IsNeedToShowNewPartsNotification);
            // Each archive unpacks into a folder named after its version, and no zip file may
            // remain once extraction is done.
            Assert.True(File.Exists(Path.Combine(updatesFolder, "2001", "parts", "992001.dat")));
            Assert.Empty(Directory.GetFiles(updatesFolder, "*.zip"));
            Assert.Empty(updatesAfterIndex);
            // The path list is read only after this signal; its sub-folders come back sorted by
            // version name.
            container.Resolve<SignalBus>().Fire<NewPartsDownloadedSignal>();
            Assert.Equal(new[] { "2001", "2002" },
                container.Resolve<INewPartsUpdatePathList>().GetSortedNewPartsSubFolders().Select(Path.GetFileName));
        }

        [Fact]
        public void OutdatedUpdatesAreListedAndCachedUpdatesRemoved()
        {
            using var server = UpdateStandIn.Start();
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var updatesFolder = Path.Combine(root, "data", "NewParts", "Updates");
            // 1999 is older than anything the server lists and 2001 is still current, so only 1999
            // counts as outdated.
            Directory.CreateDirectory(Path.Combine(updatesFolder, "1999"));
            Directory.CreateDirectory(Path.Combine(updatesFolder, "2001"));
            // Fired so the path list picks up the two folders just made.
            container.Resolve<SignalBus>().Fire<NewPartsDownloadedSignal>();
            var service = container.Resolve<IPartsUpdateService>();

            Assert.Equal(new[] { Path.Combine(updatesFolder, "1999") }, service.GetOutdatedLocalUpdates());
            // Removes the whole Updates folder, not only the outdated entry; after the rebuild,
            // history.txt must list 2001 and 2002, each with a tab-separated value.
            service.RemoveAllCachedUpdates();
            HostScene.RunFramesUntilDone(service.RebuildIndexAsync());

            Assert.False(Directory.Exists(updatesFolder));
            Assert.Equal(new[] { "2001\tNone", "2002\tSilent" },
                File.ReadAllLines(Path.Combine(root, "data", "NewParts", "history.txt")));
        }

        [Fact]
        public void ReplaceInfoIsUpdated()
        {
            using var server = UpdateStandIn.Start();
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var service = container.Resolve<IReplaceInfoUpdateService>();
            // newUpdateAfter starts true, so the assert below fails unless the second check really
            // ran and returned false.
            bool newUpdate = false, applied = false, newUpdateAfter = true;

            async UniTask Run()
            {
                newUpdate = await service.CheckNewUpdateAsync();
                // Must apply the download to ReplaceList.txt and leave no data.zip behind.
                applied = await service.DownloadAndApplyNewUpdateAsync(CancellationToken.None);
                newUpdateAfter = await service.CheckNewUpdateAsync();
            }

            HostScene.RunFramesUntilDone(Run());

            var folder = Path.Combine(root, "data", "ReplaceInfo");
            Assert.True(newUpdate && applied);
            Assert.False(newUpdateAfter);
            // ReplaceList.txt holds tab-separated pairs; this line pairs 3001old.dat with
            // 3001.dat.
            Assert.Contains("3001old.dat\t3001.dat", File.ReadAllLines(Path.Combine(folder, "ReplaceList.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "data.zip")));
        }

        [Fact]
        public void ContestPalettesAreUpdated()
        {
            using var server = UpdateStandIn.Start();
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var folder = Path.Combine(root, "data", "ContestPalette");
            // A palette for a contest the server no longer lists; the update must delete it.
            Directory.CreateDirectory(Path.Combine(folder, "palettes"));
            File.WriteAllText(Path.Combine(folder, "palettes", "OldContest"), "3001.dat\t1\n");

            HostScene.RunFramesUntilDone(container.Resolve<IContestPaletteUpdateService>()
                .UpdateContestPaletteAsync(CancellationToken.None));

            // Only the server's active contest remains in the palettes folder.
            Assert.Equal(new[] { "CastleContest" }, Directory.GetFiles(Path.Combine(folder, "palettes")).Select(Path.GetFileName));
            // The palette is saved exactly as served: tab-separated part and number lines, each
            // ending in a newline.
            Assert.Equal("3001.dat\t4\n3003.dat\t1\n", File.ReadAllText(Path.Combine(folder, "palettes", "CastleContest")));
            // The contest's parts archive is unpacked under submodelparts.
            Assert.True(File.Exists(Path.Combine(folder, "submodelparts", "parts", "castle_tower.ldr")));
            Assert.Contains("CastleContest", File.ReadAllText(Path.Combine(folder, "ContestInfo.txt")));
        }

        [Fact]
        public void AContestListThatIsNotJsonKeepsTheLocalPalettes()
        {
            // The test changes a copy rather than the shared UpdatesData, so other tests still get
            // a well-formed list.
            var data = CopyOfServerData();
            // Content that cannot be parsed as JSON.
            File.WriteAllText(Path.Combine(data, "Contest", "ContestInfo.json"), "oops");
            using var server = UpdateStandIn.Start(data);
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var folder = Path.Combine(root, "data", "ContestPalette");
            var palette = Path.Combine(folder, "palettes", "CastleContest");
            Directory.CreateDirectory(Path.GetDirectoryName(palette));
            File.WriteAllText(palette, "3001.dat\t4\n");
            // The contest list saved by an earlier run; a failed parse must leave it exactly as
            // written.
            var contestInfo = "[{ \"IsActive\": true, \"PaletteName\": \"CastleContest\", \"PaletteURL\": \"https://updates.example/Contest/palettes/CastleContest\", \"PalettePartsDataZipURL\": \"\" }]";
            File.WriteAllText(Path.Combine(folder, "ContestInfo.txt"), contestInfo);

            HostScene.RunFramesUntilDone(container.Resolve<IContestPaletteUpdateService>()
                .UpdateContestPaletteAsync(CancellationToken.None));

            Assert.True(File.Exists(palette));
            Assert.Equal("3001.dat\t4\n", File.ReadAllText(palette));
            Assert.Equal(contestInfo, File.ReadAllText(Path.Combine(folder, "ContestInfo.txt")));
        }

        [Fact]
        public void AContestWhosePaletteFailsToDownloadIsDownloadedAtTheNextRun()
        {
            var data = CopyOfServerData();
            // Deleting the palette from the copy makes its download fail while the contest is
            // still listed.
            var serverPalette = Path.Combine(data, "Contest", "palettes", "CastleContest");
            File.Delete(serverPalette);
            using var server = UpdateStandIn.Start(data);
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var service = container.Resolve<IContestPaletteUpdateService>();
            var folder = Path.Combine(root, "data", "ContestPalette");

            HostScene.RunFramesUntilDone(service.UpdateContestPaletteAsync(CancellationToken.None));

            // A contest whose palette failed is kept out of ContestInfo.txt, which is what makes
            // the next run try it again.
            Assert.DoesNotContain("CastleContest", File.ReadAllText(Path.Combine(folder, "ContestInfo.txt")));
            // The server has the palette again.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "UpdatesData", "Contest", "palettes", "CastleContest"), serverPalette);

            // Second run on the same service, now that the server has the palette again.
            HostScene.RunFramesUntilDone(service.UpdateContestPaletteAsync(CancellationToken.None));

            Assert.Equal("3001.dat\t4\n3003.dat\t1\n", File.ReadAllText(Path.Combine(folder, "palettes", "CastleContest")));
            Assert.Contains("CastleContest", File.ReadAllText(Path.Combine(folder, "ContestInfo.txt")));
        }

        [Fact]
        public void ServerDownKeepsTheLocalData()
        {
            // No server is started, so every request in this test fails.
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var replaceInfo = Path.Combine(root, "data", "ReplaceInfo");
            Directory.CreateDirectory(replaceInfo);
            // A local version that must survive the failed check unchanged.
            File.WriteAllText(Path.Combine(replaceInfo, "version.txt"), "2");
            var palette = Path.Combine(root, "data", "ContestPalette", "palettes", "CastleContest");
            Directory.CreateDirectory(Path.GetDirectoryName(palette));
            File.WriteAllText(palette, "3001.dat\t4\n");
            // Starts true so the assert proves the check ran and answered false.
            bool newReplaceInfo = true;
            List<PartsUpdateInfo> newParts = null;

            async UniTask Run()
            {
                newReplaceInfo = await container.Resolve<IReplaceInfoUpdateService>().CheckNewUpdateAsync();
                newParts = await container.Resolve<IPartsUpdateService>().PrepareDownloadNewUpdatesAsync();
                await container.Resolve<IContestPaletteUpdateService>().UpdateContestPaletteAsync(CancellationToken.None);
            }

            HostScene.RunFramesUntilDone(Run());

            // With the server unreachable there is no replace update, no new parts, and no local
            // file is touched.
            Assert.False(newReplaceInfo);
            Assert.Empty(newParts);
            Assert.Equal("2", File.ReadAllText(Path.Combine(replaceInfo, "version.txt")));
            Assert.True(File.Exists(palette));
        }

        [Fact]
        public void ZipEntryOutsideTheUpdatesFolderIsRefused()
        {
            // A fresh data folder holding only a history and one archive, so the server offers
            // version 2001 alone.
            var data = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            var zipPath = Path.Combine(data, "NewPartsRepository", "Updates", "2001.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            File.WriteAllText(Path.Combine(data, "NewPartsRepository", "history.txt"), "2001\tNone\n");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // The first entry's name climbs out of the extraction folder; the second is an
                // ordinary part inside it.
                foreach (var name in new[] { "../evil.dat", "2001/parts/good.dat" })
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write("0 " + name);
                }
            }

            using var server = UpdateStandIn.Start(data);
            var container = UpdateStandIn.LoadFirstScene(out var root);
            var service = container.Resolve<IPartsUpdateService>();

            async UniTask Run()
            {
                // Download must still report success: the bad entry is skipped rather than failing
                // the whole update.
                Assert.True(await service.DownloadNewUpdatesAsync(await service.PrepareDownloadNewUpdatesAsync()));
            }

            HostScene.RunFramesUntilDone(Run());

            // Entries unpack under Updates, so ../evil.dat would land directly in NewParts.
            Assert.False(File.Exists(Path.Combine(root, "data", "NewParts", "evil.dat")));
            Assert.True(File.Exists(Path.Combine(root, "data", "NewParts", "Updates", "2001", "parts", "good.dat")));
        }

        /// <summary>
        /// A copy of the stand-in server's data folder, for a test that changes what the server holds.
        /// </summary>
        private static string CopyOfServerData()
        {
            var source = Path.Combine(AppContext.BaseDirectory, "UpdatesData");
            // A random folder name keeps the copies made by different tests apart; nothing here
            // deletes them afterwards.
            var copy = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // GetRelativePath keeps each file's sub-folders, so a file such as
                // Contest/palettes/CastleContest lands at the same place in the copy.
                var target = Path.Combine(copy, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            return copy;
        }
    }
}
