using UnityEngine;

/// <summary>
/// What the installed program knows about itself: its version.
/// </summary>
public class LocalRepository
{
    private static LocalRepository s_instance;

    public static LocalRepository Instance => s_instance ??= new LocalRepository();

    public VersionInfoForClient getVersionInfo()
    {
        return new VersionInfoForClient { version = Application.version };
    }
}
