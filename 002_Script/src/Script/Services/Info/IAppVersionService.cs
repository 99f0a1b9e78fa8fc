using System;

namespace Script.Services.Info
{
    /// <summary>
    /// The running application's version and release channel.
    /// </summary>
    public interface IAppVersionService
    {
        bool IsEarlyAccess { get; }

        Version AppVersion { get; }
    }
}
