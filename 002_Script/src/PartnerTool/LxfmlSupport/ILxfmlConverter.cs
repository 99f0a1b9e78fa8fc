namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Reads an LXF or LXFML file as an LDraw file.
    /// </summary>
    public interface ILxfmlConverter
    {
        LDrawFile Convert(string path);
    }
}
