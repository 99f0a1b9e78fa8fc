// Stand-in for NGUI's UIButtonColor: the state a button shows (normal, hover, pressed, disabled) and its colours.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    public Color defaultColor = Color.white;
    public Color hover = new Color(0.88f, 0.88f, 0.88f, 1f);
    public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
    public Color disabledColor = Color.grey;

    protected State mState = State.Normal;

    public State state
    {
        get => mState;
        set => SetState(value, false);
    }

    public virtual bool isEnabled
    {
        get => enabled;
        set => enabled = value;
    }

    /// <summary>
    /// Only stores the state; NGUI's SetState also tweens the button's colour toward that state's
    /// colour.
    /// </summary>
    public virtual void SetState(State state, bool instant)
    {
        mState = state;
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isEnabled)
        {
            SetState(isOver ? State.Hover : State.Normal, false);
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (isEnabled)
        {
            SetState(isPressed ? State.Pressed : State.Normal, false);
        }
    }
}
