using System;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A dialog with confirm and cancel buttons; closing counts as cancel.
    /// </summary>
    public interface IConfirmationDialog : IView
    {
        event Action<bool> Submitted;

        public struct InitializationData
        {
            public string Title { get; set; }

            public string Content { get; set; }

            public string ConfirmButtonText { get; set; }

            public string CancelButtonText { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IConfirmationDialog>
        {
        }
    }
}
