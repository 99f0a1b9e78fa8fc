using System;

/// <summary>
/// Colour palette helpers.
/// </summary>
public static class ColorUtils
{
    private static readonly string[] CategoryNames =
    {
        "Solid Colors",
        "Transparent Colors",
        "Chrome Colors",
        "Pearl Colors",
        "Metallic Colors",
        "Milky Colors",
        "Glitter Colors",
    };

    /// <summary>
    /// The palette position of a category, or -1 for an unknown name.
    /// </summary>
    public static int IndexOfCategoryName(string categoryName)
    {
        return Array.IndexOf(CategoryNames, categoryName);
    }
}
