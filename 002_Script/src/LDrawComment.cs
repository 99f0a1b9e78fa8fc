/*
 * Keeps an LDraw type 0 line verbatim: initWithLine stores the whole line and writeToBuilder
 * appends it unchanged, while invert does nothing because the line has no geometry.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A comment or meta-command line (type 0), kept as written.
/// </summary>
public class LDrawComment : LDrawPrimitive
{
    public LDrawComment()
    {
    }

    public LDrawComment(LDrawComment original)
    {
        StrValue = original.StrValue;
        // Copies only the text and the colour field; no base copy constructor is chained.
        colorCode = original.ColorCode;
    }

    public string StrValue { get; private set; }

    public override bool initWithLine(string line)
    {
        // Stored before the base parse, so the text is kept even when the base returns false.
        StrValue = line;
        return base.initWithLine(line);
    }

    public override void invert()
    {
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        stringBuilder.Append(StrValue);
    }
}
