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
}
