using UnityEngine;

/// <summary>
/// The program's button colouring on the widget kit: the state a button shows and the colour for each.
/// </summary>
public class SBButtonColor : MonoBehaviour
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

    public State CurrentState { get; private set; } = State.Normal;

    public virtual void SetState(State state, bool instant)
    {
        CurrentState = state;
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = state switch
            {
                State.Hover => hover,
                State.Pressed => pressed,
                State.Disabled => disabledColor,
                _ => defaultColor,
            };
        }
    }
}
