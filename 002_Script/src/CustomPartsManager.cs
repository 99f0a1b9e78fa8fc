using System.Collections.Generic;
using System.IO;
using Script.Supports.StudioPath;

/// <summary>
/// The user's own part files: the folders under the custom parts directory that hold them, in the
/// order they are searched.
/// </summary>
public class CustomPartsManager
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
}
