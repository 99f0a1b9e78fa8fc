// Stand-in for NGUI's NGUIText: measures text in a fixed-width font (each character half the font size wide,
// each line the font size high), wrapped at the label width when asked.
using UnityEngine;

public static class NGUIText
{
    public static int fontSize = 16;
    public static float rectWidth = 1000000f;

    public static Vector2 CalculatePrintedSize(string text) => CalculatePrintedSize(text, true);

    public static Vector2 CalculatePrintedSize(string text, bool wrap)
    {
        if (string.IsNullOrEmpty(text))
        {
            return Vector2.zero;
        }
        float charWidth = fontSize * 0.5f;
        float widest = 0f;
        int lines = 0;
        foreach (string line in text.Split('\n'))
        {
            float w = line.Length * charWidth;
            int count = 1;
            if (wrap && rectWidth > 0f && w > rectWidth)
            {
                count = Mathf.CeilToInt(w / rectWidth);
                w = rectWidth;
            }
            widest = Mathf.Max(widest, w);
            lines += count;
        }
        return new Vector2(widest, lines * fontSize);
    }
}
