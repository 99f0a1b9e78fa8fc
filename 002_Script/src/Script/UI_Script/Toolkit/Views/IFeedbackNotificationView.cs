using System;
using Studio.UI;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A feedback prompt: a star rating to confirm, or a dismissal; after confirming it shows the
    /// confirmation text and, once it has arrived, the confirmation image.
    /// </summary>
    public interface IFeedbackNotificationView : IView
    {
        /// <summary>
        /// Raised with the chosen rating (1 or more).
        /// </summary>
        event Action<int> Confirmed;

        event Action Dismissed;

        Texture2D ConfirmationImage { get; set; }

        public struct InitializationData
        {
            public string Title { get; set; }

            public string Prompt { get; set; }

            public string ConfirmText { get; set; }

            public string DismissText { get; set; }

            public string ConfirmationTitle { get; set; }

            public string ConfirmationText { get; set; }

            public bool HasConfirmationImage { get; set; }

            public Texture2D ConfirmationImage { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IFeedbackNotificationView>
        {
        }
    }
}
