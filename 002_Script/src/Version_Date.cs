/// <summary>
/// A program version as files record it, such as "2.1.3_2" ("Editor" for the editor's own
/// builds).
/// </summary>
public class Version_Date
{
    public Version_Date(string versionString)
    {
        VersionString = versionString;
    }

    public string VersionString { get; }

    public override string ToString()
    {
        return VersionString;
    }

    public string ToStringForDisplay()
    {
        return VersionString;
    }

    public static implicit operator Version_Date(string versionString)
    {
        return versionString == null ? null : new Version_Date(versionString);
    }
}
