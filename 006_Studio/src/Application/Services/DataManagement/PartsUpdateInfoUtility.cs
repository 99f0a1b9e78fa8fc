using System;
using Script.Patcher;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Reads the lines of a history.txt: "version[TAB mode]".
    /// </summary>
    public static class PartsUpdateInfoUtility
    {
        /// <summary>
        /// Returns null for a line without a version number; a missing or unknown mode reads as None.
        /// </summary>
        public static PartsUpdateInfo ParseLine(string line)
        {
            var fields = line.Split(new[] { '\t', ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length == 0 || !int.TryParse(fields[0], out var versionNo))
            {
                return null;
            }

            var mode = UpdateModeT.None;
            if (fields.Length > 1 && Enum.TryParse<UpdateModeT>(fields[1], true, out var parsed))
            {
                mode = parsed;
            }

            return new PartsUpdateInfo { VersionNo = versionNo, Mode = mode };
        }
    }
}
