/*
 * Declares the file and folder operations that services call through an interface, so they can be
 * given a different implementation. Only the contract is set here: how paths are resolved, what a
 * missing file does and how unzipping reports progress all depend on the implementation supplied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    /// <summary>
    /// File and folder access, so services can be given another file system.
    /// </summary>
    public interface IFileSystemService
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);

        Stream GetFileStream(string path);

        Stream CreateFile(string path);

        void CreateDirectory(string path);

        void DeleteFile(string path);

        void DeleteDirectory(string path, bool recursive);

        string ReadAllText(string path);

        string[] ReadAllLines(string path);

        byte[] ReadAllBytes(string path);

        void WriteAllText(string path, string contents);

        void WriteAllLines(string path, IEnumerable<string> lines);

        /// <summary>
        /// The search pattern is optional and defaults to null; the meaning of null is left to the
        /// implementation.
        /// </summary>
        string[] EnumerateFiles(string path, string searchPattern = null);

        bool HasWritePermissionOnFile(string path);

        /// <summary>
        /// Progress is optional; callers that do not need updates can leave it null.
        /// </summary>
        UniTask UnzipFileAsync(string zipFilePath, string targetDirectory, IProgress<BasicProgressData> progress = null);
    }
}
