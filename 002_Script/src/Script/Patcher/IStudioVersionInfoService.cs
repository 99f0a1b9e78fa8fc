namespace Script.Patcher
{
    /// <summary>
    /// Source of the running client's version numbers and the part database version it was built
    /// against.
    /// </summary>
    public interface IStudioVersionInfoService
    {
        /// <summary>
        /// Gets the client version information include the major, minor, bugfix version.
        /// </summary>
        VersionInfoForClient ClientVersionInfo { get; }

        /// <summary>
        /// Gets the part database version.
        /// </summary>
        int PartsDBVersion { get; }

        /// <summary>
        /// Reloads the version information of the client.
        /// </summary>
        void ReloadVersionInfo();
    }
}
