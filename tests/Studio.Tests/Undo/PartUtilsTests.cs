/*
 * Checks colour validation end to end. A model is opened with three boxes, two of them in colour
 * code 1, and cached meta info is written that lists only two colours for that part. That cache is
 * loaded, the validator is built and the file-loaded signal is fired. The two code-1 boxes must
 * come out as a single issue, with a suggested colour that is applied to the parts when asked. The
 * cache must be loaded and the part info resolved before validation runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PriviNex.PartUtils;
using Studio.Application.Signals.FileState;
using Studio.DataModel.Info;
using Xunit;
using Zenject;

namespace Studio.Tests.Undo
{
    public class PartUtilsTests
    {
        [Fact]
        public void PartsInAColourTheirPartDoesNotComeInAreGroupedWithTheNearestAvailableColour()
        {
            // bx4 (box4.dat) comes in red (BL 5) and black (BL 11) only; two boxes are blue.
            const string model = "0 Boxes\n0 Name: boxes.ldr\n"
                + "1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n"
                + "1 1 100 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n"
                + "1 1 200 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n";
            // Opens the model text under the given file name and returns the container along with
            // the studio object.
            var container = UndoScene.Open("boxes.ldr", model, out var studio);
            var cache = Path.Combine(container.Resolve<Script.Supports.StudioPath.CachedApplicationDataDirectory>().Path,
                BLBrickMetaInfoManager.BLBrickMetaInfoFolderName);
            Directory.CreateDirectory(cache);
            // The file is written where BLBrickMetaInfoManager reads its cached meta info, keyed
            // by part id with its weight, available colour ids and update time.
            File.WriteAllText(Path.Combine(cache, BLBrickMetaInfoManager.AllBLBrickMetaInfoFileName), JsonConvert.SerializeObject(new
            {
                bx4 = new { Weight = 1.0, AvailableColors = new[] { new { ColorId = 5 }, new { ColorId = 11 } }, LastUpdatedTime = DateTime.Now },
            }));
            // The cached meta info, as the start-up reads it (without asking the backend, which tests do not run).
            var metaInfo = container.Resolve<BLBrickMetaInfoManager>();
            // The private cache-loading method is called through reflection, and frames run until
            // its UniTask completes, so the meta info is in memory before validation.
            HostScene.RunFramesUntilDone((UniTask<bool>)typeof(BLBrickMetaInfoManager)
                .GetMethod("LoadAllMetaInfoFromLocalCacheAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(metaInfo, null));
            var parts = studio.LoadedFile.ActiveModel.Steps[0].SubParts.ToList();
            // Waits until every part has its PartInfo resolved, because validation needs each
            // part's info.
            UndoScene.WaitUntil(() => parts.All(p => p.Model?.PartInfo != null));
            var blue = parts.Where(p => p.ColorCode == 1).ToList();

            var validator = container.Instantiate<ColorValidator>(new object[] { new Progress<BasicProgressData>() });
            // GameWorld fires this once the file's parts are all in the scene.
            container.Resolve<SignalBus>().Fire<FileFullyLoadedSignal>();
            // After the signal, UpdateDataIfNecessary reports true, which means it rebuilt its
            // data.
            Assert.True(validator.UpdateDataIfNecessary());

            var issue = Assert.Single(validator.GetIssuedList());
            // Both code-1 boxes end up in the single issue, and the box already in an available
            // colour is not included.
            Assert.Equal(blue.ToHashSet(), issue._partList.ToHashSet());
            Assert.Equal(0, issue.SuggestedColor);
            // Applying the suggestion recolours the issue's parts, checked here through its first
            // part.
            validator.ApplySuggested(issue);
            Assert.Equal(0, issue.FirstPart.ColorCode);
            // Releases the validator once the checks are done.
            validator.CleanUp();
        }
    }
}
