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
    }
}
