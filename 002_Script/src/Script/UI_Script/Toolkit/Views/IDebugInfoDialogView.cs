using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The dialog with the version and the build's branch and commit.
    /// </summary>
    public interface IDebugInfoDialogView : IView
    {
        public struct InitializationData
        {
            public string Version { get; set; }

            public string BranchName { get; set; }

            public string CommitId { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IDebugInfoDialogView>
        {
        }
    }
}
