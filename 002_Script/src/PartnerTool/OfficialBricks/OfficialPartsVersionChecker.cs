/*
 * Keeps the time of the last successful official parts update in a text file in the cached
 * application data directory. The read returns DateTime.MinValue when the file is missing, and
 * logs and also returns MinValue when the text cannot be parsed, so both cases look like "never
 * updated". The write stores the current UTC time in the invariant culture's general format. That
 * format has whole seconds only, and the invariant-culture read can parse it.
 */
using System;
using System.Globalization;
using Script.Supports.StudioPath;
using Studio.Application.Services;
using UnityEngine;

namespace PartnerTool.OfficialBricks
{
    public class OfficialPartsVersionChecker : IOfficialPartsVersionChecker
    {
        private const string k_OfficialPartsLastUpdateFile = "OfficialPartsLastUpdate.txt";

        private readonly IFileSystemService _fileSystemService;
        private readonly CachedApplicationDataDirectory _cachedApplicationDataDirectory;

        public OfficialPartsVersionChecker(
            IFileSystemService fileSystemService,
            CachedApplicationDataDirectory cachedApplicationDataDirectory)
        {
            _fileSystemService = fileSystemService;
            _cachedApplicationDataDirectory = cachedApplicationDataDirectory;
        }

        public DateTime GetLastUpdateTimeUtc()
        {
            var filePath = System.IO.Path.Combine(_cachedApplicationDataDirectory.Path, k_OfficialPartsLastUpdateFile);
            var lastUpdateTime = DateTime.MinValue;
            if (_fileSystemService.FileExists(filePath))
            {
                // With DateTimeStyles.None the parsed value has Kind Unspecified. DateTime
                // comparison looks only at ticks, so the value still compares directly with the
                // server's UTC time.
                if (DateTime.TryParse(_fileSystemService.ReadAllText(filePath), CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var parsedTime))
                {
                    lastUpdateTime = parsedTime;
                }
                else
                {
                    Debug.LogError("Failed to parse last update time from file: " + filePath);
                }
            }

            return lastUpdateTime;
        }

        public void UpdateLastUpdateTime()
        {
            var filePath = System.IO.Path.Combine(_cachedApplicationDataDirectory.Path, k_OfficialPartsLastUpdateFile);
            // The UTC time is written in the invariant culture so the invariant-culture parse in
            // GetLastUpdateTimeUtc reads it back the same way on any locale.
            _fileSystemService.WriteAllText(filePath, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
        }
    }
}
