using UnityEngine;

/// <summary>
/// An item of a popup list: its untranslated text and value; a click selects it in the list's root.
/// </summary>
public class SBMenuItem : MonoBehaviour
{
    public string OriginalText;
    public string mValue;

    protected virtual void OnClick()
    {
        SBPopUpList list = GetComponentInParent<SBPopUpList>();
        if (list != null)
        {
            list.SelectItem(this);
        }
    }
}
