namespace Studio.UI.Handler
{
    /// <summary>
    /// Shows the mouse cursor for a state.
    /// </summary>
    public interface ICursorHandler<TState>
    {
        void UpdateState(TState state);
    }
}
