namespace Studio.DataModel.Info
{
    /// <summary>
    /// A colour's material, in the palette's category order (ColorUtils category names).
    /// </summary>
    public enum ColorType
    {
        Solid,
        Transparent,
        Chrome,
        Pearl,
        Metallic,
        Milky,
        Glitter
    }
}
