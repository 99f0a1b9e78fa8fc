using System.IO;
using Script.Supports;
using Script.Supports.StudioPath;

/// <summary>
/// Folders derived from the injected studio paths.
/// </summary>
public class StudioPathInfoManager
{
    private static StudioPathInfoManager s_Instance;

    public static StudioPathInfoManager Instance => s_Instance ??= new StudioPathInfoManager();

    /// <summary>
    /// Model files of the sub-model palette, ending with a separator.
    /// </summary>
    public string DefaultSubmodelPaletteModelDataDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "SubmodelPalette", "ModelData") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The custom parts folder as a full path, for prefix matching.
    /// </summary>
    public string CustomPartsDir => Path.GetFullPath(StudioPathBase<CustomPartsDirectory>.Instance.Path);

    /// <summary>
    /// The replace info from the update server, ending with a separator.
    /// </summary>
    public string StudioReplaceInfoDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "ReplaceInfo") + Path.DirectorySeparatorChar;
}
