// Stand-in for the engine's SystemInfo: facts about this machine; graphics values are fixed mid-range numbers.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        public static int graphicsShaderLevel => 50;
        public static int graphicsPixelFillrate => -1;
        public static int graphicsMemorySize => 4096;
        public static string operatingSystem => RuntimeInformation.OSDescription;

        // A stable per-machine, per-user hash.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var bytes = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
                return Convert.ToHexString(bytes).ToLowerInvariant();
            }
        }
    }
}
