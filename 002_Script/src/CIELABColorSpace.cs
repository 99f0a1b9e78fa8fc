using UnityEngine;

/// <summary>
/// Mutable value type: Set changes a copy unless it is called on a variable or field.
/// </summary>
public struct CIELABColorSpace 
{
    /// <summary>
    /// CIE L*
    /// </summary>
    public float l;
    /// <summary>
    /// CIE a*
    /// </summary>
	public float a;
    /// <summary>
    /// CIE b*
    /// </summary>
    public float b;

    public CIELABColorSpace(float l, float a, float b)
    {
        this.l = l;
        this.a = a;
        this.b = b;
    }

    public CIELABColorSpace(CIELABColorSpace c)
    {
        l = c.l;
        a = c.a;
        b = c.b;
    }

    public void Set(CIELABColorSpace c)
    {
        l = c.l;
        a = c.a;
        b = c.b;
    }
}
