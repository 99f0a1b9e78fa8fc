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
		// Fields 2 to 13 hold four points; they are stored in reverse order with Z negated.
		string[] array = line.Split(' ');
		colorCode = StudioColor.parseColorCodeFromString(array[1]);
		vertices[0] = new Vector3(parseFloat(array[11]), parseFloat(array[12]), 0f - parseFloat(array[13]));
		vertices[1] = new Vector3(parseFloat(array[8]), parseFloat(array[9]), 0f - parseFloat(array[10]));
		vertices[2] = new Vector3(parseFloat(array[5]), parseFloat(array[6]), 0f - parseFloat(array[7]));
		vertices[3] = new Vector3(parseFloat(array[2]), parseFloat(array[3]), 0f - parseFloat(array[4]));
		Vector3 rhs = vertices[1] - vertices[0];
		Vector3 rhs2 = vertices[3] - vertices[0];
		Vector3 rhs3 = vertices[3] - vertices[2];
		Vector3 lhs = vertices[1] - vertices[2];
		Vector3 lhs2 = vertices[0] - vertices[3];
		Vector3 rhs4 = vertices[2] - vertices[3];
		// The three cross products are the corner normals at vertices 0, 2 and 3; if any two point
		// opposite ways, the quad is bow-tied.
		Vector3 lhs3 = Vector3.Cross(rhs, rhs2);
		Vector3 vector2 = Vector3.Cross(rhs3, lhs);
		Vector3 vector3 = Vector3.Cross(lhs2, rhs4);
		// Swapping two neighbouring vertices turns a self-crossing outline into a convex loop.
		if (Vector3.Dot(lhs3, vector3) < 0f)
		{
			Vector3 vector4 = vertices[2];
			vertices[2] = vertices[3];
			vertices[3] = vector4;
		}
		else if (Vector3.Dot(vector2, vector3) < 0f)
		{
			Vector3 vector5 = vertices[1];
			vertices[1] = vertices[2];
			vertices[2] = vector5;
		}
		return true;
	}

	/// <summary>
	/// Reverses the vertex order, which flips the face winding.
	/// </summary>
	public override void invert()
	{
		Vector3 vector = vertices[3];
		vertices[3] = vertices[0];
		vertices[0] = vector;
		vector = vertices[2];
		vertices[2] = vertices[1];
		vertices[1] = vector;
	}

	public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, System.Collections.Generic.Dictionary<string, string> nameConversionDic = null)
	{
		string text = string.Empty + colorCode;
		if (withBLId)
		{
			text = string.Empty + IColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
		}
		if (colorCode < 0)
		{
			text = "0x2" + IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
		}
		// Written in reverse storage order with Z negated, matching initWithLine, but with only
		// three decimals, so a reload can shift the points slightly.
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "4 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3}", text, vertices[3].x, vertices[3].y, 0f - vertices[3].z, vertices[2].x, vertices[2].y, 0f - vertices[2].z, vertices[1].x, vertices[1].y, 0f - vertices[1].z, vertices[0].x, vertices[0].y, 0f - vertices[0].z);
	}
}
