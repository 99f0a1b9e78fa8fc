using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The popup of a critical notification: title, web content, an optional image, a learn-more link, a
    /// "don't show again" toggle and the confirm and update buttons.
    /// </summary>
    public interface ICriticalNotificationPopupView : IView
    {
        public struct InitializationData
        {
            public string Title { get; set; }

            /// <summary>
            /// The downloaded image; null while it loads or when there is none.
            /// </summary>
            public Texture2D Image { get; set; }

            public bool HasImage { get; set; }

            public string LearnMoreText { get; set; }

            public bool ShowDismissToggle { get; set; }

            public string DismissText { get; set; }

            public string ConfirmText { get; set; }

            public bool ShowUpdateButton { get; set; }

            public string UpdateText { get; set; }

            public bool HasMoreNotifications { get; set; }
        }

        InitializationData Data { get; set; }

        /// <summary>
        /// The "don't show again" choice.
        /// </summary>
        IObservableValue<bool> DismissValue { get; }

        IWebContentViewComponent ContentView { get; }

        event Action ConfirmButtonClicked;

        event Action UpdateButtonClicked;

        event Action LearnMoreLinkClicked;

        public class Factory : Zenject.PlaceholderFactory<ICriticalNotificationPopupView>
        {
        }
    }
}
