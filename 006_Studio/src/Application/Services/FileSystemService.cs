/*
 * Implements the file system service as thin wrappers over System.IO, so exceptions from the
 * framework reach the caller unchanged. Instance lazily creates one shared object on first use.
 * HasWritePermissionOnFile tests write access by opening the file. UnzipFileAsync extracts an
 * archive on the thread pool with the DotNetZip library and reports progress after each entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    /// <summary>
    /// IFileSystemService over the local disk.
    /// </summary>
    public class FileSystemService : IFileSystemService
    {
        private static FileSystemService s_Instance;

        public static FileSystemService Instance => s_Instance ??= new FileSystemService();

        public bool FileExists(string path) => File.Exists(path);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public Stream GetFileStream(string path) => File.OpenRead(path);

        public Stream CreateFile(string path) => File.Create(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void DeleteFile(string path) => File.Delete(path);

        public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public string[] ReadAllLines(string path) => File.ReadAllLines(path);

        public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        public void WriteAllLines(string path, IEnumerable<string> lines) => File.WriteAllLines(path, lines);

        /// <summary>
        /// A null pattern matches all files; the result is an array of top-directory paths only.
        /// </summary>
        public string[] EnumerateFiles(string path, string searchPattern = null) =>
            Directory.GetFiles(path, searchPattern ?? "*");

        public bool HasWritePermissionOnFile(string path)
        {
            try
            {
                // Opens the existing file for read and write access and closes it at once, so a
                // missing file, a lock or a denied access all give false.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public UniTask UnzipFileAsync(string zipFilePath, string targetDirectory, IProgress<BasicProgressData> progress = null)
        {
            // The extraction runs on a thread-pool thread, so progress reports are made from that
            // thread.
            return Task.Run(() =>
            {
                using var zipFile = ZipFile.Read(zipFilePath);
                var done = 0;
                foreach (var entry in zipFile)
                {
                    // Existing files at the target are overwritten without prompting.
                    entry.Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
                    // Reported after each entry, with the entry count, the number done so far and
                    // the entry's name; a three-entry archive reports 1, 2 and 3 against 3.
                    progress?.Report(new BasicProgressData(zipFile.Count, ++done, entry.FileName));
                }
            }).AsUniTask();
        }
    }
}
