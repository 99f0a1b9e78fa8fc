/*
 * Reads and writes the .info entry of an .io archive. LoadFileInfo opens the archive with
 * DotNetZip, extracts the entry into memory and passes its text to ParseFileInfo.
 * WriteFileInfoToString builds the same JSON in reverse. All work runs synchronously, and the
 * returned UniTask is already completed.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace Script.Services
{
    /// <summary>
    /// The .info entry of an .io file: JSON with the saving version and the part count.
    /// </summary>
    public class StudioFileInfoService : IStudioFileInfoService
    {
        public UniTask<StudioFileInfo> LoadFileInfo(string ioFilePath)
        {
            using (ZipFile zipFile = new ZipFile(ioFilePath))
            {
                ZipEntry entry = zipFile[".info"];
                // An archive without the entry gives a default StudioFileInfo instead of an error.
                if (entry == null)
                {
                    return UniTask.FromResult(new StudioFileInfo());
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    entry.Extract(stream);
                    // Extract leaves the stream at its end, so it must be rewound before reading.
                    stream.Position = 0;
                    return UniTask.FromResult(ParseFileInfo(new StreamReader(stream).ReadToEnd()));
                }
            }
        }

        public StudioFileInfo ParseFileInfo(string infoStr)
        {
            JObject json = JObject.Parse(infoStr);
            string version = (string)json["version"];
            // A missing version stays null, and a missing total_parts becomes 0.
            return new StudioFileInfo
            {
                Version = version == null ? null : new VersionInfoForClient { version = version },
                PartCount = (int?)json["total_parts"] ?? 0
            };
        }

        public string WriteFileInfoToString(StudioFileInfo studioFileInfo)
        {
            return new JObject
            {
                ["version"] = studioFileInfo.Version?.version?.VersionString,
                ["total_parts"] = studioFileInfo.PartCount
            }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
