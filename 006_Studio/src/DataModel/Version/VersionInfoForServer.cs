using System.Collections.Generic;

namespace Studio.DataModel.Version
{
    /// <summary>
    /// The update server's version file: one released version a line, oldest first; lines starting
    /// with "//" are comments.
    /// </summary>
    public class VersionInfoForServer
    {
        public List<string> patchVersionList { get; } = new List<string>();

        /// <summary>
        /// False when the text holds no version.
        /// </summary>
        public bool parseString(string text)
        {
            patchVersionList.Clear();
            foreach (var line in text.Split('\n'))
            {
                var version = line.Trim();
                if (version.Length != 0 && !version.StartsWith("//"))
                {
                    patchVersionList.Add(version);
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
        /// The version file marks no update as mandatory; an unlisted version is what forces one.
        /// </summary>
        public bool isHaveMandatory(Version_Date myVersion)
        {
            return false;
        }
    }
}
