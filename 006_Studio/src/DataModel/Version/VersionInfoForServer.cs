using System;
using System.Collections.Generic;

namespace Studio.DataModel.Version
{
    /// <summary>
    /// The update server's version file: one released version a line, oldest first, followed by
    /// "required" when every older version must update to it; lines starting with "//" are comments.
    /// </summary>
    public class VersionInfoForServer
    {
        public List<string> patchVersionList { get; } = new List<string>();

        private readonly List<string> _requiredVersionList = new List<string>();

        /// <summary>
        /// False when the text holds no version.
        /// </summary>
        public bool parseString(string text)
        {
            patchVersionList.Clear();
            _requiredVersionList.Clear();
            foreach (var line in text.Split('\n'))
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length != 0 && !words[0].StartsWith("//"))
                {
                    patchVersionList.Add(words[0]);
                    if (words.Length > 1 && words[1] == "required")
                    {
                        _requiredVersionList.Add(words[0]);
                    }
                }
            }

            return patchVersionList.Count != 0;
        }

        /// <summary>
        /// The listed versions after <paramref name="myVersion"/>; all of them when it is not listed.
        /// </summary>
        public List<string> getNewVersionDates(Version_Date myVersion)
        {
            var index = patchVersionList.IndexOf(myVersion?.VersionString.Trim());
            return patchVersionList.GetRange(index + 1, patchVersionList.Count - index - 1);
        }

        /// <summary>
        /// A version the server no longer lists is not supported.
        /// </summary>
        public bool isMyVersionIsValid(Version_Date myVersion)
        {
            return patchVersionList.Contains(myVersion?.VersionString.Trim());
        }

        /// <summary>
        /// Whether a listed version after <paramref name="myVersion"/> is marked required.
        /// </summary>
        public bool isHaveMandatory(Version_Date myVersion)
        {
            return getNewVersionDates(myVersion).Exists(_requiredVersionList.Contains);
        }
    }
}
