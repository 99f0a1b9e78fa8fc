using System.IO;

namespace Script.Supports
{
    /// <summary>
    /// Helpers for names that become files.
    /// </summary>
    public static class FileSystemUtility
    {
        /// <summary>
        /// Replaces every character that a file name may not hold, on any platform, with '_'.
        /// Returns true when the name was already safe.
        /// </summary>
        public static bool SanitizeFileName(string name, out string safeName)
        {
            char[] chars = (name ?? "").ToCharArray();
            bool isSafe = true;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] < 32 || "<>:\"/\\|?*".IndexOf(chars[i]) >= 0 || System.Array.IndexOf(Path.GetInvalidFileNameChars(), chars[i]) >= 0)
                {
                    chars[i] = '_';
                    isSafe = false;
                }
            }
            safeName = new string(chars);
            return isSafe;
        }
    }
}
