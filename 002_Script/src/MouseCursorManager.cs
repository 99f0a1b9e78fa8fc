using Studio.UI.Handler;

/// <summary>
/// Keeps the state of the mouse cursor that the screen shows.
/// </summary>
public class MouseCursorManager : ICursorHandler<MouseCursorManager.MouseState>
{
    public enum MouseState
    {
        Normal,
        Link
    }

    public static MouseCursorManager Current { get; } = new MouseCursorManager();

    public MouseState State { get; private set; }

    public void UpdateState(MouseState state)
    {
        State = state;
    }
}
