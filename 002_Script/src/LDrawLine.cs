/*
 * Parses, inverts and writes an LDraw type 2 line. Fields 2-4 and 5-7 hold the two points. Reading
 * puts the second point into vertices[0] and negates Z, and writing reverses both steps, so a line
 * that is read and then written keeps its points in the original order.
 */
using System.Collections.Generic;
using System.Text;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

/// <summary>
/// An edge line (type 2): two points, stored in reverse order with Z negated like LDrawQuad.
/// </summary>
public class LDrawLine : LDrawPrimitive
{
    public LDrawLine()
    {
        vertices = new Vector3[2];
    }

    public LDrawLine(LDrawLine original)
        : base(original)
    {
    }

    public override bool initWithLine(string line)
    {
        if (line == null)
        {
            return false;
        }
        string[] fields = line.Split(' ');
        // Field 1 is the colour, 2-4 the first point and 5-7 the second; e.g. "2 4 1 2 3 4 5 6"
        // gives vertices[0] = (4,5,-6) and vertices[1] = (1,2,-3).
        colorCode = StudioColor.parseColorCodeFromString(fields[1]);
        vertices[0] = new Vector3(parseFloat(fields[5]), parseFloat(fields[6]), 0f - parseFloat(fields[7]));
        vertices[1] = new Vector3(parseFloat(fields[2]), parseFloat(fields[3]), 0f - parseFloat(fields[4]));
        return base.initWithLine(line);
    }

    public override void invert()
    {
        // Swaps the two points, which for a line changes only the order they are written in.
        Vector3 swap = vertices[1];
        vertices[1] = vertices[0];
        vertices[0] = swap;
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        // The colour text starts as the colour code and becomes the BL colour id when withBLId is
        // set. A negative code is always replaced by "0x2" plus the colour's RGB hex, whatever
        // withBLId says.
        string colorText = string.Empty + colorCode;
        if (withBLId)
        {
            colorText = string.Empty + IColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
        }
        if (colorCode < 0)
        {
            colorText = "0x2" + IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
        }
        // Writes vertices[1] first with Z negated back, using three decimals and the invariant
        // culture, which restores the order initWithLine read.
        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "2 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3}", colorText, vertices[1].x, vertices[1].y, 0f - vertices[1].z, vertices[0].x, vertices[0].y, 0f - vertices[0].z);
    }
}
