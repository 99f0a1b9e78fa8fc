/*
 * Checks ApplyPatcherUpdateStep against a real patch zip in the resolved install directory.
 * Entries are written or overwrite existing files. Names listed in the deletion file are removed,
 * and so are entries carrying the deletion comment. The zip itself is deleted afterwards.
 */
using System.IO;
using System.Threading;
using Ionic.Zip;
using Studio.Startup.Initialization;
using Studio.Startup.Initialization.Steps;
using Xunit;
using StudioPath = Script.Supports.StudioPath;

namespace Studio.Tests.Startup
{
    public class ApplyPatcherUpdateStepTests
    {
        [Fact]
        public void PatchZipIsExtractedListedFilesDeletedAndZipRemoved()
        {
            var container = HostScene.LoadFirstScene(out _);
            var appDirectory = container.Resolve<StudioPath.CurrentDirectory>().Path;
            var zipPath = container.Resolve<StudioPath.PatcherUpdateZipFile>().Path;
            Directory.CreateDirectory(appDirectory);
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            File.WriteAllText(Path.Combine(appDirectory, "obsolete.dll"), "old");
            File.WriteAllText(Path.Combine(appDirectory, "keep.txt"), "old");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("bin/new.dll", "new");
                zip.AddEntry("keep.txt", "new");
                // The listing holds one name followed by a blank line, so a blank line in it must
                // not break the step or delete anything else.
                zip.AddEntry(ApplyPatcherUpdateStep.DeletionFileName, "obsolete.dll\r\n\r\n");
                // An entry marked with the deletion comment deletes its file rather than being
                // written; removed.dll never existed on disk, so this only proves it is not
                // extracted.
                zip.AddEntry("removed.dll", "x").Comment = ApplyPatcherUpdateStep.DeletionCommentString;
                zip.Save(zipPath);
            }

            var step = (IInitializationStep)container.Instantiate<ApplyPatcherUpdateStep>();
            HostScene.RunFramesUntilDone(step.ExecuteAsync(CancellationToken.None));

            Assert.Equal("new", File.ReadAllText(Path.Combine(appDirectory, "bin", "new.dll")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(appDirectory, "keep.txt")));
            Assert.False(File.Exists(Path.Combine(appDirectory, "obsolete.dll")));
            Assert.False(File.Exists(Path.Combine(appDirectory, "removed.dll")));
            Assert.False(File.Exists(Path.Combine(appDirectory, ApplyPatcherUpdateStep.DeletionFileName)));
            Assert.False(File.Exists(zipPath));
        }
    }
}
