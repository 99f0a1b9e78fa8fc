namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The texts every okay dialog shows.
    /// </summary>
    public interface IOkayDialogInitializationData
    {
        string Title { get; }

        string Content { get; }

        /// <summary>
        /// Null or empty keeps the button text of the layout.
        /// </summary>
        string OkayButtonText { get; }
    }
}
