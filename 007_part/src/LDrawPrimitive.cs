/*
 * Base for every primitive line of an LDraw file. It holds the colour code, vertices, hidden flag,
 * index and owning step, and declares the parse, invert, hit-test and write hooks that subclasses
 * override. Colour and hidden changes raise delegates, while ColorCodeWONotification changes the
 * colour silently. The static parseFloat and roundFloat helpers snap values to a 0.00001 grid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Services;
using Studio.DataModel.Info;

public abstract class LDrawPrimitive
{
	public delegate void IntDelegate(int colorCode);

	public delegate void VoidDelegate();

	public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);

	public VoidDelegate onColorChanged;

	public VoidDelegate onHideChanged;

	public LDrawPrimitiveDelegate onHideChangedWithPrimitive;

	protected Vector3[] vertices;

	protected int colorCode;

	protected LDrawStep parentStep;

	protected bool isHided;

	private string originalLine;

	public int Index { get; set; }

	/// <summary>
	/// Every assignment raises both hide delegates, even when the value is unchanged.
	/// </summary>
	public bool IsHided
	{
		get
		{
			return isHided;
		}
		set
		{
			isHided = value;
			if (onHideChanged != null)
			{
				onHideChanged();
			}
			if (onHideChangedWithPrimitive != null)
			{
				onHideChangedWithPrimitive(this);
			}
		}
	}

	public LDrawStep ParentStep
	{
		get
		{
			return parentStep;
		}
		set
		{
			parentStep = value;
		}
	}

	public Vector3[] Vertices => vertices;

	public StudioColor LDrawColor => IColorLibrary.Instance.GetStudioColorForLDrawCode(ColorCode);

	public Color Color => IColorLibrary.Instance.GetColorForLDrawCode(ColorCode);

	public int ColorCode
	{
		get
		{
			return colorCode;
		}
		set
		{
			colorCode = value;
			if (onColorChanged != null)
			{
				onColorChanged();
			}
		}
	}

	public int ColorCodeWONotification
	{
		set
		{
			colorCode = value;
		}
	}

	public LDrawPrimitive()
	{
		// In LDraw, colour code 16 means the colour is inherited from the parent line.
		colorCode = 16;
	}

	public LDrawPrimitive(LDrawPrimitive original)
		: this()
	{
		// Vertices are copied one by one, so transforming the copy leaves the original in place;
		// the original must have a vertex array.
		vertices = new Vector3[original.vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = original.vertices[i];
		}
		colorCode = original.ColorCode;
	}

	public void applyTransform(Matrix4x4 matrix)
	{
		for (int i = 0; i < vertices.Length; i++)
		{
			// MultiplyPoint3x4 skips the projective row, so the matrix is treated as affine.
			vertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
		}
	}

	public virtual bool initWithLine(string line)
	{
		originalLine = line;
		return true;
	}

	public static float parseFloat(string str, float precision = 0.00001f)
	{
		try
		{
			// Rounds to the nearest multiple of precision; e.g. "1.000004" gives 1.0. If float
			// parsing throws, double parsing is tried, and if that also fails the result is 0.
			return Mathf.Round(float.Parse(str, System.Globalization.CultureInfo.InvariantCulture) / precision) * precision;
		}
		catch
		{
			try
			{
				return Mathf.Round((float)double.Parse(str, System.Globalization.CultureInfo.InvariantCulture) / precision) * precision;
			}
			catch
			{
				return 0f;
			}
		}
	}

	public static float roundFloat(float fValue, float precision = 0.00001f)
	{
		return Mathf.Round(fValue / precision) * precision;
	}

	public abstract void invert();

	public virtual void hitTest(Ray pickRay, Matrix4x4 transform, Hashtable hits)
	{
	}

	public virtual string write(bool withBLId)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		// Writes with the defaults: old format and no name conversion.
		writeToBuilder(withBLId, stringBuilder);
		return stringBuilder.ToString();
	}

	public virtual void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
	{
	}
}
