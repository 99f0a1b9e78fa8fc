namespace Script.Services.Info
{
    /// <summary>
    /// The operating system the application runs on.
    /// </summary>
    public interface ISystemInfoService
    {
        OSType OSType { get; }

        string OSVersion { get; }
    }
}
