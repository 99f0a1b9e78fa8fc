/*
 * Static helpers that delete a folder tree, move subfolders and copy a directory tree with
 * overwrite options, working directly on System.IO.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Studio.Supports.Utils
{
    public class FileIOUtility
    {
        /// <summary>
        /// Deletes the folder itself as well as its contents. A path that does not exist is ignored.
        /// </summary>
        public static void DeleteFolder(string dirPath)
        {
            DeleteFolder(new DirectoryInfo(dirPath));
        }

        /// <summary>
        /// Files go first, then each subfolder is deleted recursively, so Directory.Delete is only
        /// reached once the folder has no entries left.
        /// </summary>
        public static void DeleteFolder(DirectoryInfo directoryInfo)
        {
            if (!Directory.Exists(directoryInfo.FullName))
            {
                return;
            }

            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDir in directoryInfo.GetDirectories())
            {
                DeleteFolder(subDir);
            }
            Directory.Delete(directoryInfo.FullName);
        }

        public static void MoveSubFolders(string srcDir, string destDir)
        {
            if (!Directory.Exists(srcDir))
            {
                return;
            }
            var subFolders = Directory.GetDirectories(srcDir);

            foreach (var subFolder in subFolders)
            {
                // The new path is destDir joined to the folder's last segment with no separator
                // added, so destDir must end in a separator. For example, destDir "/out/" and
                // subfolder "/src/a" give "/out/a". Directory.Move throws if that target already
                // exists.
                Directory.Move(subFolder, destDir + subFolder.Substring(subFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1));
            }
        }

        /// <summary>
        /// When overwriteOnly is true, a file is copied only if a file of that name already exists
        /// at the destination. Otherwise, overwrite decides whether an existing file is replaced or
        /// CopyTo throws.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs = true, bool overwrite = true, bool overwriteOnly = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a destination inside the
            // source is not picked up at this level.
            DirectoryInfo[] dirs = dir.GetDirectories();
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // Mac print protection creates icon files without extension so exclude icon files for copy.
                if (file.Name.StartsWith("Icon") && string.IsNullOrEmpty(file.Extension))
                {
                    continue;
                }
                string tempPath = Path.Combine(destDirName, file.Name);
                if (overwriteOnly)
                {
                    if (File.Exists(tempPath))
                    {
                        file.CopyTo(tempPath, true);
                        Debug.Log("Overwrite: " + tempPath);
                    }
                }
                else
                {
                    file.CopyTo(tempPath, overwrite);
                }
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    // Nested calls always pass overwrite true and overwriteOnly false. The
                    // caller's choices therefore apply only to top-level files, and nested files
                    // always replace existing ones.
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs, true, false);
                }
            }
        }
    }
}
