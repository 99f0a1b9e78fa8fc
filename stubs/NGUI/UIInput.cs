// Stand-in for NGUI's UIInput: a text field's value, its placeholder and its submit/change/deselect lists.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    /// <summary>
    /// A validator: the character to add, or '\0' to refuse it.
    /// </summary>
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public static UIInput current;

    public string defaultText = "";
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onDeselected = new List<EventDelegate>();

    [SerializeField]
    private string mValue = "";

    public string value
    {
        get => mValue;
        set
        {
            value ??= "";
            if (mValue == value)
            {
                return;
            }
            mValue = value;
            UIInput was = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = was;
        }
    }

    public bool isSelected
    {
        get => UICamera.selectedObject == gameObject;
        set
        {
            if (value)
            {
                UICamera.selectedObject = gameObject;
            }
            else if (UICamera.selectedObject == gameObject)
            {
                UICamera.selectedObject = null;
                UIInput was = current;
                current = this;
                EventDelegate.Execute(onDeselected);
                current = was;
            }
        }
    }

    // What the field does on Enter: runs onSubmit.
    public void Submit()
    {
        UIInput was = current;
        current = this;
        EventDelegate.Execute(onSubmit);
        current = was;
    }
}
