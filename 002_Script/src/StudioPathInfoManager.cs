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
    /// The install folder's data (part, colour and LDD mapping files), ending with a separator.
    /// </summary>
    public string ApplicationDataDirectory =>
        Path.Combine(StudioPathBase<AppDirectory>.Instance.Path, "data") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The replace info from the update server, ending with a separator.
    /// </summary>
    public string StudioReplaceInfoDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "ReplaceInfo") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The user's palettes ("Folders/" beneath), Recent and Hidden Parts, ending with a separator.
    /// </summary>
    public string BucketFolderDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "Palettes") + "/";

    /// <summary>
    /// Where the new-parts palette file (newparts.txt) lies when no update folder holds one.
    /// </summary>
    public string NewPartsPaletteDirectory => StudioPathBase<NewPartsDirectory>.Instance.Path;

    /// <summary>
    /// Recovery copies of the open files (*.ldr), ending with a separator.
    /// </summary>
    public string AutoSaveModelDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "AutoSave") + Path.DirectorySeparatorChar;

    /// <summary>
    /// Where the cache's folders are moved when the start fails and the user asks to troubleshoot,
    /// ending with a separator; each backup is a dated folder beneath.
    /// </summary>
    public string CachedAppDataBackupDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "CachedAppDataBackup") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The files of the program's own automated tests (OpenTestModel.io, ...), in the install folder, ending with a
    /// separator.
    /// </summary>
    public static string AppTestFolderPath =>
        Path.Combine(StudioPathBase<AppDirectory>.Instance.Path, "Test") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The part mapping files, among them the new parts' review sheet: the install folder's data.
    /// </summary>
    public static string MappingInfoDirectory => Instance.ApplicationDataDirectory;

    /// <summary>
    /// The older gallery's cache (images, model files, banners), ending with a separator.
    /// </summary>
    public static string CachedGalleryItemDirectory =>
        Path.Combine(StudioPathBase<CachedGalleryDataDirectory>.Instance.Path, "GalleryItems") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The user manual in the install folder, ending with a separator.
    /// </summary>
    public static string ManualDirectory =>
        Path.Combine(StudioPathBase<AppDirectory>.Instance.Path, "Manual") + Path.DirectorySeparatorChar;

    /// <summary>
    /// The contest palettes the contest update writes, ending with a separator.
    /// </summary>
    public static string ContestPaletteDirectory =>
        Path.Combine(StudioPathBase<AppDataDirectory>.Instance.Path, "ContestPalette", "palettes") + Path.DirectorySeparatorChar;
}
