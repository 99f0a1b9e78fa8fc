/*
 * Lists the folders and part files that make up the official parts set. GetFolderPathList returns
 * the configured parts folder first, then an OfficialParts folder under the Unity data path, so a
 * loader can scan both in that order. GetPartsNameList and GetPartsPathList scan only the
 * configured folder through the injected file system service and keep the files that pass
 * AcceptableFileMask. The constructor publishes the newest instance through the static Instance
 * property and Dispose clears it, so Instance is null before any construction and after disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Script.Supports.StudioPath;

namespace PartnerTool.OfficialBricks
{
    public class OfficialPartsService : IOfficialPartsService, IDisposable
    {
        public const string OfficialPartsDirectoryInLDrawName = "OfficialParts";

        /// <summary>
        /// Set by every constructor call and cleared by Dispose. A second instance replaces the
        /// first, and disposing either one clears it.
        /// </summary>
        public static OfficialPartsService Instance { get; private set; }

        private readonly Studio.Application.Services.IFileSystemService _fileSystemService;

        private readonly string _partsFolderPath;
        
        public OfficialPartsService(
            Studio.Application.Services.IFileSystemService fileSystemService,
            OfficialBrickPartsDirectory officialBrickPartsDirectory)
        {
            _fileSystemService = fileSystemService;
            _partsFolderPath = officialBrickPartsDirectory.Path;
            Instance = this;
        }

        public void Dispose()
        {
            Instance = null;
        }


        public List<string> GetFolderPathList()
        {
            // The order matters to a loader that keeps the first file of each name: a file in the
            // configured folder wins over one with the same name under the data path.
            return new List<string>()
            {
                _partsFolderPath,
                Path.Combine(UnityEngine.Application.dataPath, OfficialPartsDirectoryInLDrawName)
            };
        }

        public List<string> GetPartsNameList()
        {
            var partNames = new List<string>();
            // A missing folder gives an empty list rather than an exception, and the same holds in
            // GetPartsPathList.
            if (_fileSystemService.DirectoryExists(_partsFolderPath))
            {
                foreach (var filePath in _fileSystemService.EnumerateFiles(_partsFolderPath))
                {
                    if (AcceptableFileMask(filePath))
                    {
                        partNames.Add(Path.GetFileName(filePath));
                    }
                }
            }

            return partNames;
        }

        public List<string> GetPartsPathList()
        {
            var partPaths = new List<string>();

            if (_fileSystemService.DirectoryExists(_partsFolderPath))
            {
                foreach (var filePath in _fileSystemService.EnumerateFiles(_partsFolderPath))
                {
                    if (AcceptableFileMask(filePath))
                    {
                        partPaths.Add(filePath);
                    }
                }
            }
            return partPaths;
        }

        /// <summary>
        /// Rejects dot-prefixed names, such as macOS metadata files, and accepts only the .dat,
        /// .col and .conn extensions. The extension test is case-sensitive, so "3001.DAT" is
        /// rejected.
        /// </summary>
        private bool AcceptableFileMask(string filePath)
        {
            // mac文件处理
            if (Path.GetFileName(filePath).StartsWith("."))
            {
                return false;
            }

            bool res;
            string e = Path.GetExtension(filePath);
            
            if (e == ".dat" || e == ".col" || e == ".conn")
            {
                res = true;
            }
            else
            {
                res = false;
            }

            return res;
        }
    }    
}
