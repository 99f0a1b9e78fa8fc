using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Ins_StyleHelper;
using UnityEngine;

/// <summary>
/// The paper of the instruction: its size in millimetres (A4 by default), orientation, margins, the
/// paper name and the unit it is shown in.
/// </summary>
public class Ins_PageSetupData
{
    public Ins_PageSetupData()
    {
    }

    public Ins_PageSetupData(XmlElement element)
    {
        float.TryParse(element.GetAttribute("Width"), NumberStyles.Float, CultureInfo.InvariantCulture, out float width);
        float.TryParse(element.GetAttribute("Height"), NumberStyles.Float, CultureInfo.InvariantCulture, out float height);
        if (width > 0 && height > 0)
        {
            CustomSize = new Vector2(width, height);
        }
        IsPortrait = element.GetAttribute("Portrait") != "False";
        if (Enum.TryParse(element.GetAttribute("Unit"), out LengthUnitT unit))
        {
            LengthUnit = unit;
        }
        string[] margins = element.GetAttribute("Margins").Split(',');
        if (margins.Length == 4)
        {
            Margins = new Vector4(ParseFloat(margins[0]), ParseFloat(margins[1]), ParseFloat(margins[2]), ParseFloat(margins[3]));
        }
        if (element.HasAttribute("PaperType"))
        {
            PaperType = element.GetAttribute("PaperType");
        }
    }

    private static float ParseFloat(string text)
    {
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
        return value;
    }

    /// <summary>
    /// Width and height of the paper held upright, in millimetres.
    /// </summary>
    public Vector2 CustomSize { get; set; } = new Vector2(210f, 297f);

    public bool IsPortrait { get; set; } = true;

    public LengthUnitT LengthUnit { get; set; } = LengthUnitT.Millimeters;

    /// <summary>
    /// Left, top, right and bottom margins, in millimetres.
    /// </summary>
    public Vector4 Margins { get; set; }

    public string PaperType { get; set; } = "A4";

    /// <summary>
    /// The paper's width and height as it lies (landscape swaps them), in the given unit.
    /// </summary>
    public Vector2 GetPaperSize(LengthUnitT unit)
    {
        Vector2 size = IsPortrait ? CustomSize : new Vector2(CustomSize.y, CustomSize.x);
        return Ins_StyleHelper.LengthUnit.ConvertUnits(size, LengthUnitT.Millimeters, unit);
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode node)
    {
        XmlElement element = (XmlElement)node;
        element.SetAttribute("Width", CustomSize.x.ToString(CultureInfo.InvariantCulture));
        element.SetAttribute("Height", CustomSize.y.ToString(CultureInfo.InvariantCulture));
        element.SetAttribute("Portrait", IsPortrait ? "True" : "False");
        element.SetAttribute("Unit", LengthUnit.ToString());
        element.SetAttribute("Margins", string.Join(",", new[] { Margins.x, Margins.y, Margins.z, Margins.w }.Select(m => m.ToString(CultureInfo.InvariantCulture))));
        element.SetAttribute("PaperType", PaperType);
    }
}
