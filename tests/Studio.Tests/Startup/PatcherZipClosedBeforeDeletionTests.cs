/*
 * Checks that ApplyPatcherUpdateStep closes the patch zip before deleting it, even where an open
 * file cannot be deleted. LockingFileSystem forwards every IFileSystemService call to
 * FileSystemService.Instance. It records each FileStream that a call returns. It makes DeleteFile
 * throw while one of those streams is still readable for the same path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ionic.Zip;
using Studio.Application.Services;
using Studio.Startup.Initialization;
using Studio.Startup.Initialization.Steps;
using Xunit;
using StudioPath = Script.Supports.StudioPath;

namespace Studio.Tests.Startup
{
    public class PatcherZipClosedBeforeDeletionTests
    {
        /// <summary>
        /// The disk as Windows keeps it: a file that a stream still holds open cannot be deleted.
        /// </summary>
        public class LockingFileSystem : DispatchProxy
        {
            private readonly List<FileStream> _opened = new List<FileStream>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // CanRead turns false once a FileStream is disposed, so a closed stream no longer
                // blocks deletion; the argument is made a full path to match FileStream.Name.
                if (method.Name == nameof(IFileSystemService.DeleteFile) && _opened.Any(s => s.CanRead && s.Name == Path.GetFullPath((string)args[0])))
                {
                    throw new IOException("The file is being used by another process.");
                }

                var result = method.Invoke(FileSystemService.Instance, args);
                if (result is FileStream stream)
                {
                    _opened.Add(stream);
                }

                return result;
            }
        }

        [Fact]
        public void TheAppliedZipIsClosedBeforeItIsDeleted()
        {
            var container = HostScene.LoadFirstScene(out _);
            var zipPath = container.Resolve<StudioPath.PatcherUpdateZipFile>().Path;
            Directory.CreateDirectory(container.Resolve<StudioPath.CurrentDirectory>().Path);
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = new ZipFile())
            {
                zip.AddEntry("new.dll", "new");
                zip.Save(zipPath);
            }

            // The proxy is handed to Instantiate as an extra argument, so the step takes it as its
            // IFileSystemService and every file call of the step goes through it.
            var step = (IInitializationStep)container.Instantiate<ApplyPatcherUpdateStep>(new object[] { DispatchProxy.Create<IFileSystemService, LockingFileSystem>() });
            HostScene.RunFramesUntilDone(step.ExecuteAsync(CancellationToken.None));

            Assert.False(File.Exists(zipPath));
        }
    }
}
