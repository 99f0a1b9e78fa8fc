using System;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The analytics consent popup: accept or decline on first launch, later a toggle and a confirm button.
    /// </summary>
    public interface IUnityAnalyticsConsentView : IView
    {
        public struct InitializationData
        {
            public bool IsOptedIn { get; set; }

            public bool HasPreviouslyConfirmed { get; set; }

            public bool HasPreviouslyTrackedData { get; set; }
        }

        public struct Result
        {
            public bool IsOptedIn { get; set; }

            public bool DeleteData { get; set; }
        }

        InitializationData Data { get; set; }

        /// <summary>
        /// Raised with the choice, before the popup closes.
        /// </summary>
        event Action<Result> Submitted;

        public class Factory : Zenject.PlaceholderFactory<IUnityAnalyticsConsentView>
        {
        }
    }
}
