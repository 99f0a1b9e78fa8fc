using System;
using System.Globalization;
using System.Xml;
using Ins_StyleHelper;
using UnityEngine;

/// <summary>
/// The paper of the instruction: its size in millimetres (A4 by default), orientation and the unit
/// it is shown in.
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
    }

    /// <summary>
    /// Width and height of the paper held upright, in millimetres.
    /// </summary>
    public Vector2 CustomSize { get; set; } = new Vector2(210f, 297f);

    public bool IsPortrait { get; set; } = true;

    public LengthUnitT LengthUnit { get; set; } = LengthUnitT.Millimeters;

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
    }
}
