/*
 * Holds a four-vertex face read from an LDraw type-4 line and written back to one. Vertices are
 * stored in reverse file order with z negated, then reordered if the corner normals show the
 * corners do not all turn the same way.
 */
using UnityEngine;
using Studio.Application.Services;
using Studio.DataModel.Info;

public class LDrawQuad : LDrawPrimitive
{
	public LDrawQuad()
	{
		vertices = new Vector3[4];
	}

	public LDrawQuad(LDrawQuad original)
		: base(original)
	{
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
		colorCode = StudioColor.parseColorCodeFromString(fields[1]);
		// File corners are stored last to first, and writeToBuilder reverses them again on output.
		vertices[0] = new Vector3(parseFloat(fields[11]), parseFloat(fields[12]), 0f - parseFloat(fields[13]));
		vertices[1] = new Vector3(parseFloat(fields[8]), parseFloat(fields[9]), 0f - parseFloat(fields[10]));
		vertices[2] = new Vector3(parseFloat(fields[5]), parseFloat(fields[6]), 0f - parseFloat(fields[7]));
		vertices[3] = new Vector3(parseFloat(fields[2]), parseFloat(fields[3]), 0f - parseFloat(fields[4]));
		Vector3 edge01 = vertices[1] - vertices[0];
		Vector3 edge03 = vertices[3] - vertices[0];
		Vector3 edge23 = vertices[3] - vertices[2];
		Vector3 edge21 = vertices[1] - vertices[2];
		Vector3 edge30 = vertices[0] - vertices[3];
		Vector3 edge32 = vertices[2] - vertices[3];
		Vector3 normal0 = Vector3.Cross(edge01, edge03);
		Vector3 normal2 = Vector3.Cross(edge23, edge21);
		Vector3 normal3 = Vector3.Cross(edge30, edge32);
		// Normals at corners 0, 2 and 3 are compared: if corner 3 disagrees with corner 0,
		// vertices 2 and 3 swap; otherwise, if it disagrees with corner 2, vertices 1 and 2 swap.
		if (Vector3.Dot(normal0, normal3) < 0f)
		{
			Vector3 swap = vertices[2];
			vertices[2] = vertices[3];
			vertices[3] = swap;
		}
		else if (Vector3.Dot(normal2, normal3) < 0f)
		{
			Vector3 swap = vertices[1];
			vertices[1] = vertices[2];
			vertices[2] = swap;
		}
		return true;
	}

	public override void invert()
	{
		// Reversing the order from 0,1,2,3 to 3,2,1,0 flips the winding and so the face's facing.
		Vector3 swap = vertices[3];
		vertices[3] = vertices[0];
		vertices[0] = swap;
		swap = vertices[2];
		vertices[2] = vertices[1];
		vertices[1] = swap;
	}

	public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, System.Collections.Generic.Dictionary<string, string> nameConversionDic = null)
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
		// Coordinates are written with three decimals, in reverse vertex order with z negated.
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "4 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3}", colorText, vertices[3].x, vertices[3].y, 0f - vertices[3].z, vertices[2].x, vertices[2].y, 0f - vertices[2].z, vertices[1].x, vertices[1].y, 0f - vertices[1].z, vertices[0].x, vertices[0].y, 0f - vertices[0].z);
	}
}
