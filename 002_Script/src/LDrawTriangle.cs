/*
 * Parses, inverts and writes an LDraw type 3 line, with or without UVs. Reading stores the three
 * points last-first with Z negated and reverses the UVs the same way, so UVs[i] pairs with
 * vertices[i]. Writing undoes both steps, so a triangle that is read and then written keeps its
 * field order. invert swaps the first and last point together with their UVs, which reverses the
 * winding.
 */
using System.Collections.Generic;
using System.Text;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

/// <summary>
/// A triangle (type 3): three points stored in reverse order with Z negated like LDrawQuad, and,
/// on a textured line, six more fields: the UVs of the points in the same order as written.
/// </summary>
public class LDrawTriangle : LDrawPrimitive
{
    public LDrawTriangle()
    {
        vertices = new Vector3[3];
    }

    public LDrawTriangle(LDrawTriangle original)
        : base(original)
    {
        HasUV = original.HasUV;
        // Assigns the same UV array object that the original holds.
        UVs = original.UVs;
    }

    public bool HasUV { get; set; }

    public Vector2[] UVs { get; set; }

    public override bool initWithLine(string line)
    {
        if (line == null)
        {
            return false;
        }
        string[] fields = line.Split(' ');
        // Fields 2-4, 5-7 and 8-10 are the points in written order; e.g. points P, Q, R are stored
        // in vertices as R, Q, P.
        colorCode = StudioColor.parseColorCodeFromString(fields[1]);
        vertices[0] = new Vector3(parseFloat(fields[8]), parseFloat(fields[9]), 0f - parseFloat(fields[10]));
        vertices[1] = new Vector3(parseFloat(fields[5]), parseFloat(fields[6]), 0f - parseFloat(fields[7]));
        vertices[2] = new Vector3(parseFloat(fields[2]), parseFloat(fields[3]), 0f - parseFloat(fields[4]));
        // Seventeen or more fields mean a textured line. Fields 11-16 are three UV pairs, read in
        // reverse so that UVs[0] pairs with vertices[0].
        HasUV = fields.Length >= 17;
        if (HasUV)
        {
            UVs = new Vector2[]
            {
                new Vector2(parseFloat(fields[15]), parseFloat(fields[16])),
                new Vector2(parseFloat(fields[13]), parseFloat(fields[14])),
                new Vector2(parseFloat(fields[11]), parseFloat(fields[12])),
            };
        }
        return base.initWithLine(line);
    }

    public override void invert()
    {
        Vector3 swap = vertices[2];
        vertices[2] = vertices[0];
        vertices[0] = swap;
        // The UVs are swapped along with the points so each UV stays with its point.
        if (HasUV)
        {
            Vector2 uv = UVs[2];
            UVs[2] = UVs[0];
            UVs[0] = uv;
        }
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        string colorText = string.Empty + colorCode;
        if (withBLId)
        {
            colorText = string.Empty + IColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
        }
        if (colorCode < 0)
        {
            colorText = "0x2" + IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
        }
        // Writes vertices[2] first with Z negated back, which restores the order initWithLine
        // read.
        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "3 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3}", colorText, vertices[2].x, vertices[2].y, 0f - vertices[2].z, vertices[1].x, vertices[1].y, 0f - vertices[1].z, vertices[0].x, vertices[0].y, 0f - vertices[0].z);
        if (HasUV)
        {
            // UVs are written with default float formatting under the invariant culture, not with
            // the three decimals the points use.
            stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0} {1} {2} {3} {4} {5}", UVs[2].x, UVs[2].y, UVs[1].x, UVs[1].y, UVs[0].x, UVs[0].y);
        }
    }
}
