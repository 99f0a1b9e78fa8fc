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

    /// <summary>
    /// The colour a price is shown in: green up to 0.10, red from 1.00, blended between.
    /// </summary>
    public static UnityEngine.Color GetColorForPrice(float price)
    {
        return UnityEngine.Color.Lerp(UnityEngine.Color.green, UnityEngine.Color.red, (price - 0.1f) / 0.9f);
    }
}
