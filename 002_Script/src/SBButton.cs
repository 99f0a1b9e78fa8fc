using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The program's button on the widget kit: runs onClick when clicked and, as a check box or radio button, shows
/// the pressed colour while checked.
/// </summary>
public class SBButton : SBButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    private bool _isChecked;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            SetState(value ? State.Pressed : State.Normal, true);
        }
    }

    private void OnClick()
    {
        if (enabled && CurrentState != State.Disabled)
        {
            EventDelegate.Execute(onClick);
        }
    }
}
