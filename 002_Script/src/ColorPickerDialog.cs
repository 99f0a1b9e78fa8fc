/*
 * Opens a colour picker prefab over the overlay panel and reports back through delegates:
 * onColorChange for each valid typed colour, then onOkay or onCancel on closing, after which the
 * dialog destroys itself. Instantiate sets the starting colour before Start wires the controls.
 * While the dialog lives it adds the "PopUpMessage" event filter and the overlay shadow, and
 * OnDestroy removes both, so any way of destroying it restores the UI.
 */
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

    /// <summary>
    /// Without a PanelForOverlay object, the dialog stays at the scene root. Scale and position are
    /// reset after parenting, so it sits at the parent's origin at unit size.
    /// </summary>
    public static ColorPickerDialog Instantiate(Color color)
    {
        var newGameObject = (GameObject)Instantiate(Resources.Load("UI Elements/ColorPickerDialog"));
        var dialog = newGameObject.GetComponent<ColorPickerDialog>();
        var overlay = GameObject.Find("PanelForOverlay");
        if (overlay != null)
        {
            newGameObject.transform.SetParent(overlay.transform);
        }

        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;
        dialog.Color = color;
        return dialog;
    }

    private Transform Find(string name) => transform.Find("Panel").Find(name);

    /// <summary>
    /// A colour typed into the field (#RRGGBB or a colour name) becomes the picked one.
    /// </summary>
    private void OnColorInputChanged()
    {
        // Input that does not parse is ignored, so Color keeps the last valid value.
        if (ColorUtility.TryParseHtmlString(UIInput.current.value, out var color))
        {
            Color = color;
            onColorChange?.Invoke(color);
        }
    }

    private void Close(bool isOkay)
    {
        if (isOkay)
        {
            // OK passes the last valid colour, which is the starting colour if nothing valid was
            // typed.
            onOkay?.Invoke(Color);
        }
        else
        {
            onCancel?.Invoke();
        }

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(Find("ColorInput").GetComponent<UIInput>().onChange, OnColorInputChanged);
        EventDelegate.Add(Find("Okay").GetComponent<UIButton>().onClick, () => Close(true));
        EventDelegate.Add(Find("Cancel").GetComponent<UIButton>().onClick, () => Close(false));
        Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) => Close(false);
        PanelForOverlay.ShowShadow();
    }
}
