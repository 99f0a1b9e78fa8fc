using System.Collections.Generic;
using System.IO;
using Studio.Application.Services;
using Script.Supports;
using Studio.DataModel.Info;
using StudioPath = Script.Supports.StudioPath;

/// <summary>
/// The parts catalogue, read from {App}/data/StudioPartDefinition.txt: tab-separated with a header row,
/// columns Studio item no, base Studio item no, LDraw item no, BL item no, description. LDraw numbers are
/// matched without case and without the ".dat" extension; the first row for a number wins, except that the
/// parts updates' rows replace the catalogue's.
/// </summary>
public class PartIdInfoManager : IPartInfoService
{
    private const string PartDefinitionFile = "StudioPartDefinition.txt";

    private readonly Dictionary<string, PartInfo> _byLDrawItemNo = new Dictionary<string, PartInfo>();
    private readonly Dictionary<string, PartInfo> _byStudioItemNo = new Dictionary<string, PartInfo>();
    private readonly Dictionary<string, PartInfo> _byBLItemNo = new Dictionary<string, PartInfo>();

    public static PartIdInfoManager Instance { get; private set; }

    private readonly IFileSystemService _fileSystemService;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;

    public PartIdInfoManager(StudioPath.AppDirectory appDirectory, IFileSystemService fileSystemService,
        [Zenject.Inject(Optional = true)] INewPartsUpdatePathList newPartsUpdatePathList = null)
    {
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        ReadDefinitions(Path.Combine(appDirectory.Path, "data", PartDefinitionFile), false);
        LoadNewPartsUpdates();
        Instance = this;
    }

    /// <summary>
    /// Reloads the turns the gallery renders parts with, then calls onLoaded. The render rotation data is in no
    /// file of the first commit, so there is nothing to reload.
    /// </summary>
    public void loadRenderRotationInfo(System.Action onLoaded, bool isForced)
    {
        onLoaded?.Invoke();
    }

    private readonly Dictionary<string, PartInfo> _customPreviewAngles = new Dictionary<string, PartInfo>();

    /// <summary>
    /// The preview angle entry kept for a part the catalogue does not list, made on first use.
    /// </summary>
    public PartInfo GetCustomPreviewAngleFromLDrawItemNo(string ldrawItemNo)
    {
        if (!_customPreviewAngles.TryGetValue(ldrawItemNo, out var info))
        {
            info = new PartInfo { LDrawItemNo = ldrawItemNo };
            _customPreviewAngles[ldrawItemNo] = info;
        }
        return info;
    }

    /// <summary>
    /// Keeps the preview angle entries of parts the catalogue does not list.
    /// </summary>
    public void SetCustomPreviewAngle(List<PartInfo> partInfoList)
    {
        foreach (var info in partInfoList)
        {
            if (GetFirstMappingInfoFromLDraw(info.LDrawItemNo) == null)
            {
                _customPreviewAngles[info.LDrawItemNo] = info;
            }
        }
    }

    /// <summary>
    /// Reads the catalogue rows that the downloaded parts updates carry (a StudioPartDefinition.txt in
    /// an update folder); a later update's row replaces the earlier one.
    /// </summary>
    public void LoadNewPartsUpdates()
    {
        if (_newPartsUpdatePathList == null || !_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            return;
        }

        foreach (var folder in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
        {
            ReadDefinitions(Path.Combine(folder, PartDefinitionFile), true);
        }
    }

    private void ReadDefinitions(string path, bool replace)
    {
        if (!_fileSystemService.FileExists(path))
        {
            return;
        }

        string[] lines = _fileSystemService.ReadAllLines(path);
        for (int i = 1; i < lines.Length; i++)
        {
            string[] fields = lines[i].Split('\t');
            if (fields.Length < 3)
            {
                continue;
            }
            PartInfo info = new PartInfo
            {
                StudioItemNo = fields[0],
                BaseStudioItemNo = string.IsNullOrEmpty(fields[1]) ? fields[0] : fields[1],
                LDrawItemNo = fields[2],
                BLItemNo = fields.Length > 3 ? fields[3] : string.Empty,
                Description = fields.Length > 4 ? fields[4] : string.Empty,
            };
            if (replace)
            {
                _byLDrawItemNo[LDrawKey(info.LDrawItemNo)] = info;
                _byStudioItemNo[info.StudioItemNo] = info;
            }
            else
            {
                _byLDrawItemNo.TryAdd(LDrawKey(info.LDrawItemNo), info);
                _byStudioItemNo.TryAdd(info.StudioItemNo, info);
            }
            if (!string.IsNullOrEmpty(info.BLItemNo))
            {
                if (replace)
                {
                    _byBLItemNo[info.BLItemNo.ToLower()] = info;
                }
                else
                {
                    _byBLItemNo.TryAdd(info.BLItemNo.ToLower(), info);
                }
            }
        }
    }

    public PartInfo GetFirstMappingInfoFromLDraw(string ldrawItemNo)
    {
        return ldrawItemNo != null && _byLDrawItemNo.TryGetValue(LDrawKey(ldrawItemNo), out PartInfo info) ? info : null;
    }

    public PartInfo GetMappingInfoFromStudioItemNo(string studioItemNo)
    {
        return studioItemNo != null && _byStudioItemNo.TryGetValue(studioItemNo, out PartInfo info) ? info : null;
    }

    public PartInfo GetFirstMappingInfoFromLDrawLower(string ldrawItemNoLower)
    {
        return GetFirstMappingInfoFromLDraw(ldrawItemNoLower);
    }

    /// <summary>
    /// The BL item numbers of the catalogue, lower case.
    /// </summary>
    public IEnumerable<string> GetKnownBLItemNos()
    {
        return _byBLItemNo.Keys;
    }

    public PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo)
    {
        return blItemNo != null && _byBLItemNo.TryGetValue(blItemNo.ToLower(), out PartInfo info) ? info : null;
    }

    public string GetBLItemNoFromLDraw(string ldrawItemNo)
    {
        return GetFirstMappingInfoFromLDraw(ldrawItemNo)?.BLItemNo ?? string.Empty;
    }

    public string GetBLItemNoFromLDrawLower(string ldrawItemNoLower)
    {
        return GetBLItemNoFromLDraw(ldrawItemNoLower);
    }

    public string GetBLDescriptionFromLDrawItemNo(string ldrawItemNo)
    {
        return GetFirstMappingInfoFromLDraw(ldrawItemNo)?.Description ?? string.Empty;
    }

    private static string LDrawKey(string ldrawItemNo)
    {
        string key = ldrawItemNo.ToLower();
        return key.EndsWith(".dat") ? key.Substring(0, key.Length - 4) : key;
    }

    /// <summary>
    /// The name a model is written under in a file with BL ids: its BL item number with ".dat" when
    /// the catalogue maps it, else its file name.
    /// </summary>
    public string GetEmbeddingFileName(LDrawModel model)
    {
        string blItemNo = GetBLItemNoFromLDraw(model.FileName);
        return string.IsNullOrEmpty(blItemNo) ? model.FileName : blItemNo + ".dat";
    }
}
