using System.Collections.Generic;
using System.IO;

namespace PartnerTool.RedData
{
    // Load parts for RedData.
    // This class is responsible ONLY for data loading.
    public class RedDataPartsLoader : IRedDataPartsLoader
    {
        private readonly RedDataPartsService _redDataPartsService;

        // store loaded parts list for compare
        private readonly Dictionary<string, System.DateTime>
            _redDataNameToLastModifiedTime = new Dictionary<string, System.DateTime>();

        private readonly Dictionary<string, string> _redDataNameToPathMap = new Dictionary<string, string>();
        private readonly Dictionary<string, LDrawPathLibrary.PathType> _redDataNameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();

        public RedDataPartsLoader(RedDataPartsService reddataPartsService)
        {
            _redDataPartsService = reddataPartsService;
        }

        /// <summary>
        /// Determine whether the latest parts loaded have been updated or not, by checking filename and last updated time
        /// </summary>
        /// <returns></returns>
        public bool IsRedDataPartsUpdated()
        {
            var tempNameToPathMap = new Dictionary<string, string>();
            var tempNameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();
            var tempNameToLastModifiedTime = new Dictionary<string, System.DateTime>();

            LoadRedDataParts(tempNameToPathMap, tempNameToLastModifiedTime, tempNameToPathTypeMap);

            //compare
            if (tempNameToPathMap.Count != _redDataNameToPathMap.Count)
            {
                return true;
            }

            // file existence
            foreach (var item in tempNameToPathMap)
            {
                if (!_redDataNameToPathMap.TryGetValue(item.Key, out var pathValue))
                {
                    return true;
                }

                // path
                if (item.Value != pathValue)
                {
                    return true;
                }
            }

            // check last modified Date
            foreach (var item in tempNameToLastModifiedTime)
            {
                if (!_redDataNameToLastModifiedTime.TryGetValue(item.Key, out var dateTimevalue))
                {
                    return true;
                }

                // last modified time
                if (item.Value != dateTimevalue)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Load Red Data parts from all RedData part folders.
        /// </summary>
        /// <param name="redDataNameToPathMap">Map file names to file paths</param>
        /// <param name="redDataNameToLastModifiedTime">Map file names to last modified time</param>
        /// <param name="redDataNameToPathTypeMap">Map file names to path types</param>
        private void LoadRedDataParts(
            Dictionary<string, string> redDataNameToPathMap,
            Dictionary<string, System.DateTime> redDataNameToLastModifiedTime,
            Dictionary<string, LDrawPathLibrary.PathType> redDataNameToPathTypeMap)
        {
            // Folders are scanned in the order the service lists them, and the first file with a
            // given lowercased name wins. Because "parts/s" comes before "parts", an s-folder file
            // shadows a parts file of the same name.
            foreach (string folderPathReadable in _redDataPartsService.GetRedDataFolderPathList())
            {
                string folderPathInternal = folderPathReadable.Replace(@"\", "/");
                if (Directory.Exists(folderPathInternal))
                {
                    foreach (string filepath in Directory.GetFiles(folderPathInternal))
                    {
                        string pName = LDrawPathLibrary.extractFileNameFromPath(filepath.Replace(@"\", "/").Trim());
                        pName = pName.ToLower(); //lower compatible with ldrawPathLibrary
                        //parts of parts/s redundant fields
                        if (!redDataNameToPathMap.ContainsKey(pName))
                        {
                            redDataNameToPathMap.Add(pName, filepath.Replace(@"\", "/").Trim());
                            redDataNameToLastModifiedTime.Add(pName, System.IO.File.GetLastWriteTime(filepath));

                            // The path type is taken from the folder suffix: "/s" or "/s/48" gives
                            // Parts_S, "/parts" gives Parts, and anything else, including p/48 and
                            // p/8, gives P.
                            var pt = folderPathInternal.EndsWith("/s") || folderPathInternal.EndsWith("/s/48")
                                ? LDrawPathLibrary.PathType.Parts_S
                                : (folderPathInternal.EndsWith("/parts")
                                    ? LDrawPathLibrary.PathType.Parts
                                    : LDrawPathLibrary.PathType.P);
                            redDataNameToPathTypeMap[pName] = pt;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Load parts for RedData into an array (reddataNameToPathMap, etc...)
        /// </summary>
        public void LoadRedDataParts()
        {
            //reset
            _redDataNameToPathMap.Clear();
            _redDataNameToLastModifiedTime.Clear();
            _redDataNameToPathTypeMap.Clear();

            LoadRedDataParts(_redDataNameToPathMap, _redDataNameToLastModifiedTime, _redDataNameToPathTypeMap);
        }
    }

}
