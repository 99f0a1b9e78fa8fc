using System;
using System.Runtime.InteropServices;

namespace Script.Services.Info
{
    /// <summary>
    /// The operating system from the runtime. The backend knows only macOS and Windows builds, so any
    /// other system reports itself as Windows of its bitness.
    /// </summary>
    public class SystemInfoService : ISystemInfoService
    {
        public OSType OSType => RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSType.MacOS
            : Environment.Is64BitOperatingSystem ? OSType.Win64 : OSType.Win32;

        public string OSVersion => Environment.OSVersion.Version.ToString();
    }
}
