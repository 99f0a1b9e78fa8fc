using UnityEngine;

/// <summary>
/// The colour picker opened over the window: it reports each colour as it changes, the chosen one on
/// OK, and a cancel.
/// </summary>
public class ColorPickerDialog : MonoBehaviour
{
    public delegate void ColorDelegate(Color color);

    public delegate void VoidDelegate();

    public ColorDelegate onColorChange;

    public ColorDelegate onOkay;

    public VoidDelegate onCancel;

    public Color Color { get; private set; }

    public static ColorPickerDialog Instantiate(Color color)
    {
        var dialog = new GameObject("ColorPickerDialog").AddComponent<ColorPickerDialog>();
        var overlay = GameObject.Find("PanelForOverlay");
        if (overlay != null)
        {
            dialog.transform.SetParent(overlay.transform);
        }
        dialog.Color = color;
        return dialog;
    }
}
