using System;

/// <summary>
/// Orders version strings such as "2.1.3_2" part by part, numerically.
/// </summary>
public static class VersionChecker
{
    /// <summary>
    /// Below zero when version is older than other, zero when equal, above zero when newer.
    /// </summary>
    public static int Compare(Version_Date version, string other)
    {
        string[] a = version.VersionString.Split('.', '_');
        string[] b = other.Split('.', '_');
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int x = i < a.Length && int.TryParse(a[i], out int pa) ? pa : 0;
            int y = i < b.Length && int.TryParse(b[i], out int pb) ? pb : 0;
            if (x != y)
            {
                return x.CompareTo(y);
            }
        }
        return 0;
    }
}
