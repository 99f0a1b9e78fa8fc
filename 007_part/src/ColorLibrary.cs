using UnityEngine;

/// <summary>
/// Colours of the older widget kit's screens.
/// </summary>
public class ColorLibrary
{
    private static ColorLibrary s_Instance;

    public static ColorLibrary Instance => s_Instance ??= new ColorLibrary();

    /// <summary>
    /// The colour of links in texts.
    /// </summary>
    public Color HyperLink { get; } = new Color(0.16f, 0.5f, 0.87f);
}
