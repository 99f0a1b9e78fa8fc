using System.Collections.Generic;
using System.IO;

namespace PartnerTool.OfficialBricks
{
    // Load parts for OfficialParts.
    // This class is responsible ONLY for data loading.
    public class OfficialPartsLoader : IOfficialPartsLoader
    {
        private readonly IOfficialPartsService _officialOfficialPartsService;

        private readonly Dictionary<string, string> _officialNameToPathMap = new Dictionary<string, string>();
        private readonly Dictionary<string, LDrawPathLibrary.PathType> _officialNameToPathTypeMap = new Dictionary<string, LDrawPathLibrary.PathType>();

        /// <summary>
        /// Keeps the path of the first file found for each lowercased name. The game-data folder
        /// comes second, so the configured parts folder wins for duplicate names.
        /// </summary>
        public OfficialPartsLoader(OfficialPartsService officialPartsService)
        {
            _officialOfficialPartsService = officialPartsService;
        }

        /// <summary>
        /// Load Official parts from all OfficialParts part folders.
        /// </summary>
        /// <param name="officialNameToPathMap">Map file names to file paths</param>
        /// <param name="officialNameToPathTypeMap">Map file names to path types</param>
        private void LoadOfficialParts(
            Dictionary<string, string> officialNameToPathMap,
            Dictionary<string, LDrawPathLibrary.PathType> officialNameToPathTypeMap)
        {
            foreach (string folderPathReadable in _officialOfficialPartsService.GetFolderPathList())
            {
                string folderPathInternal = folderPathReadable.Replace(@"\", "/");
                if (Directory.Exists(folderPathInternal))
                {
                    foreach (string filepath in Directory.GetFiles(folderPathInternal))
                    {
                        string pName = LDrawPathLibrary.extractFileNameFromPath(filepath.Replace(@"\", "/").Trim());
                        pName = pName.ToLower(); //lower compatible with ldrawPathLibrary
                        //parts of parts/s redundant fields
                        if (!officialNameToPathMap.ContainsKey(pName))
                        {
                            officialNameToPathMap.Add(pName, filepath.Replace(@"\", "/").Trim());
                            // Official parts are always typed as Parts, whatever folder they come
                            // from.
                            var pt = LDrawPathLibrary.PathType.Parts;
                            officialNameToPathTypeMap[pName] = pt;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Load parts for OfficialParts into an array (officialNameToPathMap, etc...)
        /// </summary>
        public void LoadOfficialParts()
        {
            //reset
            _officialNameToPathMap.Clear();
            _officialNameToPathTypeMap.Clear();
            
            LoadOfficialParts(_officialNameToPathMap, _officialNameToPathTypeMap);
        }

        /// <summary>
        /// Names are stored in lowercase, so the caller must pass a lowercased name. This returns
        /// false until LoadOfficialParts has run.
        /// </summary>
        public bool TryGetPathValue(string pName, out string path)
        {
            path = null;
            return _officialNameToPathMap != null && _officialNameToPathMap.TryGetValue(pName, out path);
        }
    }
}
