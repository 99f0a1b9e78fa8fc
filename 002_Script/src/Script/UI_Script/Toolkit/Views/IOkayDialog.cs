namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// An okay dialog whose result is whether okay was clicked.
    /// </summary>
    public interface IOkayDialog : IOkayDialog<bool>
    {
        public struct InitializationData : IOkayDialogInitializationData
        {
            public string Title { get; set; }

            public string Content { get; set; }

            public string OkayButtonText { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IOkayDialog>
        {
        }
    }
}
