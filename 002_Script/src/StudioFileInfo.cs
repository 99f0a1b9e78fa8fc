/// <summary>
/// What a model file records about the program that saved it: its version, the parts database
/// version and the part count.
/// </summary>
public class StudioFileInfo
{
    public VersionInfoForClient Version { get; set; }

    public string PartsDBVersion { get; set; }

    public int PartCount { get; set; }
}
