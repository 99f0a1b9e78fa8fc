using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Script.Supports.StudioPath;
using Studio.Application.Services;

/// <summary>
/// The user's own part files: the folders under the custom parts directory that hold them, in the
/// order they are searched.
/// </summary>
public class CustomPartsManager : ICustomPartService
{
    private static readonly string[] s_PartSubFolders = { "parts", "parts/s", "p", "p/48" };

    private readonly string _customPartsDirectory;

    public static CustomPartsManager Instance { get; private set; }

    public CustomPartsManager(CustomPartsDirectory customPartsDirectory)
    {
        _customPartsDirectory = customPartsDirectory.Path;
        Instance = this;
    }

    public List<string> GetCustomFolderPathList()
    {
        List<string> list = new List<string>();
        foreach (string subFolder in s_PartSubFolders)
        {
            list.Add(Path.Combine(_customPartsDirectory, subFolder).Replace("\\", "/"));
        }
        return list;
    }

    /// <summary>
    /// The file names of the custom part files (.dat) in the parts folder.
    /// </summary>
    public List<string> GetCustomPartsNameList()
    {
        List<string> list = new List<string>();
        foreach (string path in GetCustomPartsPathList())
        {
            list.Add(Path.GetFileName(path));
        }
        return list;
    }

    /// <summary>
    /// The paths of the custom part files (.dat) in the parts folder, hidden files left out.
    /// </summary>
    public List<string> GetCustomPartsPathList()
    {
        List<string> list = new List<string>();
        string partsFolder = Path.Combine(_customPartsDirectory, "parts");
        if (Directory.Exists(partsFolder))
        {
            foreach (string path in Directory.GetFiles(partsFolder, "*.dat"))
            {
                if (!Path.GetFileName(path).StartsWith("."))
                {
                    list.Add(path.Replace("\\", "/"));
                }
            }
        }
        list.Sort(System.StringComparer.Ordinal);
        return list;
    }

    /// <summary>
    /// A model holding only the header of the part file at path.
    /// </summary>
    public async UniTask<LDrawModel> ReadCustomPartHeaderAsync(string path)
    {
        var model = new LDrawModel();
        model.initHeaderWithLines(await File.ReadAllLinesAsync(path));
        return model;
    }
}
