namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when the user's keyboard shortcut map has changed.
    /// </summary>
    public class KeyboardShortcutsUpdatedSignal
    {
    }
}
