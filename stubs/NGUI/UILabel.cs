// Stand-in for NGUI's UILabel: text on a widget; the printed size comes from NGUIText's fixed-width measure.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    public Overflow overflowMethod = Overflow.ShrinkContent;
    public int maxLineCount;
    public FontStyle fontStyle = FontStyle.Normal;

    [SerializeField]
    private string mText = "";
    [SerializeField]
    private int mFontSize = 16;

    public string text
    {
        get => mText;
        set
        {
            mText = value ?? "";
            ProcessText();
        }
    }

    public int fontSize
    {
        get => mFontSize;
        set => mFontSize = value;
    }

    public int defaultFontSize => mFontSize;

    // The size the text is printed at: under ShrinkContent, the largest size up to fontSize at which it fits the label.
    public int finalFontSize
    {
        get
        {
            int size = mFontSize;
            int savedSize = NGUIText.fontSize;
            float savedWidth = NGUIText.rectWidth;
            NGUIText.rectWidth = mWidth;
            for (; overflowMethod == Overflow.ShrinkContent && size > 1; --size)
            {
                NGUIText.fontSize = size;
                float h = NGUIText.CalculatePrintedSize(mText, true).y;
                if (h <= mHeight && (maxLineCount <= 0 || h <= maxLineCount * size)) break;
            }
            NGUIText.fontSize = savedSize;
            NGUIText.rectWidth = savedWidth;
            return size;
        }
    }

    // Sets NGUIText's measure to this label's font size and width.
    public void UpdateNGUIText()
    {
        NGUIText.fontSize = mFontSize;
        NGUIText.rectWidth = mWidth;
    }

    // A label that resizes itself takes the size of its text.
    public void ProcessText()
    {
        UpdateNGUIText();
        if (overflowMethod == Overflow.ResizeFreely)
        {
            Vector2 size = NGUIText.CalculatePrintedSize(mText, false);
            width = Mathf.CeilToInt(size.x);
            height = Mathf.CeilToInt(size.y);
        }
        else if (overflowMethod == Overflow.ResizeHeight)
        {
            height = Mathf.CeilToInt(NGUIText.CalculatePrintedSize(mText, true).y);
        }
    }
}
