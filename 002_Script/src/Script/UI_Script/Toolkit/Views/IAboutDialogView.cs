using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The about dialog: the version and the licence and help links.
    /// </summary>
    public interface IAboutDialogView : IView
    {
        public struct InitializationData
        {
            public string Version { get; set; }

            public bool IsEarlyAccess { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IAboutDialogView>
        {
        }
    }
}
