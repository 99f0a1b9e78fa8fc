namespace Script.UI_Script.Exporter
{
    /// <summary>
    /// The versions of the LXFML model format an export can write.
    /// </summary>
    public enum LXFMLVersion
    {
        Version5_0,
        Version7_0,
        Version9_0_Lite
    }
}
