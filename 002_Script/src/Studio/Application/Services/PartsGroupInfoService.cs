/*
 * Maps a part to the representative part of its group. On Zenject's Initialize it picks the data
 * file, preferring the copy in the last parts-update subfolder that has one, and loads a
 * tab-separated table of part id to representative part id.
 * GetRepresentativePartInfoFromLdrawPartName resolves an LDraw name through IPartInfoService. It
 * then looks up a representative by the part's studio item number, falls back to its base item
 * number, and otherwise returns the part itself. Before Initialize the table is empty, so lookups
 * return the base part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Script.Application.Controllers;
using Script.Services;
using Studio.Common.Path;
using Studio.DataModel.Info;
using Zenject;

namespace Studio.Application.Services
{
    public class PartsGroupInfoService : IInitializable, IPartsGroupInfoService
    {
        private IPartInfoService _partInfoService;
        
        private readonly IFileSystemService _fileSystemService;
        private readonly Script.Supports.INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly string _defaultDataFilePath;

        private readonly Dictionary<string, string> _studioIdToRepresentativePartStudioIdDic = new Dictionary<string, string>();

        public PartsGroupInfoService(IPartInfoService partInfoService, IFileSystemService fileSystemService,
            Script.Supports.INewPartsUpdatePathList newPartsUpdatePathList,
            DynamicPathBase defaultDataFilePath
        )
        {
            _partInfoService = partInfoService;
            _fileSystemService = fileSystemService;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _defaultDataFilePath = defaultDataFilePath.Path;
        }

        public void Initialize()
        {
            // This must run before any lookup, or every part maps to itself.
            string dataFilePath = GetUpToDatedDataFilePath();
            
            LoadAndBuildPartsGroupInfoDicFromDataFile(dataFilePath);
        }

        private void LoadAndBuildPartsGroupInfoDicFromDataFile(string dataFilePath)
        {
            
            _studioIdToRepresentativePartStudioIdDic.Clear();

            // The first line is a header. A row such as "A\tB" maps part A to representative B.
            string[] dataArray = _fileSystemService.ReadAllLines(dataFilePath);
            // Skip header.
            for (int i = 1; i < dataArray.Length; i++)
            {
                string[] dataArr = dataArray[i].Split('\t');
                // Rows with fewer than two columns are skipped and extra columns are ignored. A
                // repeated part id keeps the value from the last row.
                if (dataArr.Length >= 2)
                {
                    string partId = dataArr[0];
                    string reprPartId = dataArr[1];

                    _studioIdToRepresentativePartStudioIdDic[partId] = reprPartId;
                }
            }
        }

        private string GetUpToDatedDataFilePath()
        {
            string dataFilePath = _defaultDataFilePath;
            string dataFileName = Path.GetFileName(_defaultDataFilePath);

            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // Every subfolder is checked, and a later match overwrites an earlier one. The
                // result is the file in the last subfolder of the sorted list that has it, or the
                // default path if none does. For example, with subfolders u1, u2 and u3 and the
                // file in u1 and u2, u2 is chosen.
                foreach (var partsUpdateFolderPath in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                {
                    string tentativeDataFilePath = Path.Combine(partsUpdateFolderPath, dataFileName);

                    if (_fileSystemService.FileExists(tentativeDataFilePath))
                    {
                        dataFilePath = tentativeDataFilePath;
                    }
                }
            }

            return dataFilePath;
        }

        public PartInfo GetRepresentativePartInfoFromLdrawPartName(string ldrawPartName)
        {
            PartInfo baseInfo = _partInfoService.GetFirstMappingInfoFromLDraw(ldrawPartName);
            if (baseInfo == null)
            {
                // An LDraw name that has no mapping returns null instead of a representative.
                return null;
            }
            
            string representativePartStudioId;
            // The part's own item number is looked up first.
            if (_studioIdToRepresentativePartStudioIdDic.TryGetValue(baseInfo.StudioItemNo, out representativePartStudioId))
            {
                return _partInfoService.GetMappingInfoFromStudioItemNo(representativePartStudioId);
            }
            // Check BaseStudioItemNo
            if (baseInfo.StudioItemNo != baseInfo.BaseStudioItemNo && _studioIdToRepresentativePartStudioIdDic.TryGetValue(baseInfo.BaseStudioItemNo, out representativePartStudioId)) //if not representative part, use normal data 
            {
                // This is reached when the item number has no entry but a different base item
                // number does. The inequality test skips a repeat lookup when the two numbers are
                // equal.
                return _partInfoService.GetMappingInfoFromStudioItemNo(representativePartStudioId);
            }

            // Neither number is in the table, so the part is its own representative.
            return baseInfo;
        }
    }
}
