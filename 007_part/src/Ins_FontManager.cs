using UnityEngine;

/// <summary>
/// Fonts of the older widget kit's labels by family name. The engine stand-in has no fonts (nothing is drawn), so a
/// label keeps its font and takes the style and size.
/// </summary>
public class Ins_FontManager
{
    private static Ins_FontManager s_Instance;

    public static Ins_FontManager Instance => s_Instance ??= new Ins_FontManager();

    public void ChangeFontForLabel(UILabel label, string fontFamily, FontStyle fontStyle, int fontSize)
    {
        label.fontStyle = fontStyle;
        label.fontSize = fontSize;
    }
}
