/*
 * Finds RedData part files under a RedDataParts folder in the LDraw home directory and reads their
 * headers. GetRedDataFolderPathList expands that root into five subfolders in a fixed order for a
 * loader to scan. The name and path lists cover only the parts subfolder and filter it with
 * AcceptableFileMask. The static Instance is built lazily under a lock with the default LDraw home
 * directory and a new FileSystemService, apart from any instance made through the public
 * constructor.
 */
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;

namespace PartnerTool.RedData
{
    public class RedDataPartsService : IRedDataPartsService
    {
        public const string RedDataPartsDirectoryInLDrawName = "RedDataParts";

        private static RedDataPartsService s_Instance;
        private static readonly object s_SyncRoot = new object();
        
        private readonly Studio.Application.Services.IFileSystemService _fileSystemService;
        
        private readonly string _redDataFolderPath;

        /// <summary>
        /// GetRedDataFolderPathList keeps this order. A loader that keeps the first file of each
        /// name therefore prefers parts/s over parts, and parts over p.
        /// </summary>
        private static readonly List<string> s_RelativePaths = new List<string>() { "parts/s", "parts", "p", "p/48", "p/8" };

        public static RedDataPartsService Instance
        {
            get
            {
                // The null check and the assignment both sit inside the lock, so concurrent first
                // reads build only one instance.
                lock (s_SyncRoot)
                {
                    if (s_Instance == null)
                    {
                      s_Instance = new RedDataPartsService(Script.Supports.StudioPath.LDrawHomeDirectory.Instance, new Studio.Application.Services.FileSystemService());
                    }
                }

                return s_Instance;
            }
        }

        public RedDataPartsService(
            Script.Supports.StudioPath.LDrawHomeDirectory lDrawHomeDirectory,
            Studio.Application.Services.IFileSystemService fileSystemService)
        {
            // The root is fixed at construction, so this instance never sees a later change to the
            // LDraw home directory.
            _redDataFolderPath = Path.Combine(lDrawHomeDirectory.Path, RedDataPartsDirectoryInLDrawName);
            _fileSystemService = fileSystemService;
        }


        public List<string> GetRedDataFolderPathList()
        {
            List<string> redDataMetadataFolder = new List<string>();
            foreach (var path in s_RelativePaths)
            {
                // Entries like "p/48" keep their forward slash while Path.Combine joins with the
                // platform separator, so on Windows a result can mix both. The loader replaces
                // backslashes before it matches folder suffixes.
                redDataMetadataFolder.Add(Path.Combine(_redDataFolderPath, path));
            }
            
            return redDataMetadataFolder;
        }
        
        public string GetRedDataRootFolder()
        {
            return _redDataFolderPath;
        }

        public List<string> GetRedDataPartsNameList()
        {
            // Only the top-level parts folder is listed; the parts/s and p subfolders are not.
            string partsDir = Path.Combine(_redDataFolderPath, "parts");
            var partNames = new List<string>();
            
            if (_fileSystemService.DirectoryExists(partsDir))
            {
                foreach (var filePath in _fileSystemService.EnumerateFiles(partsDir))
                {
                    if (AcceptableFileMask(filePath))
                    {
                        partNames.Add(Path.GetFileName(filePath));
                    }
                }
            }
            return partNames;
        }

        public List<string> GetRedDataPartsPathList()
        {
            string partsDir = Path.Combine(_redDataFolderPath, "parts");
            List<string> partPaths = new List<string>();

            if (_fileSystemService.DirectoryExists(partsDir))
            {
                foreach (var filePath in _fileSystemService.EnumerateFiles(partsDir))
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
        /// Uses the same rule as the official parts filter: no dot-prefixed names, and only the
        /// case-sensitive extensions .dat, .col and .conn.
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


        /// <summary>
        /// Reads the header of a RedData part .dat file.
        /// </summary>
        /// <param name="filePath"></param>
        public async UniTask<LDrawModel> ReadRedDataPartHeaderAsync(string filePath)
        {
            // The whole file is read before parsing. The returned model holds only header data and
            // is flagged with IsRedData.
            var modeWithOnlyHeaderData = new LDrawModel();
            string[] strings = await File.ReadAllLinesAsync(filePath);
            modeWithOnlyHeaderData.initHeaderWithLines(strings);
            modeWithOnlyHeaderData.IsRedData = true;
            
            return modeWithOnlyHeaderData;
        }
    }    
}
