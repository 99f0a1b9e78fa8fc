/// <summary>
/// The running client's version.
/// </summary>
public class VersionInfoForClient
{
    /// <summary>
    /// The version as the update server's version file writes it.
    /// </summary>
    public Version_Date version;
}
