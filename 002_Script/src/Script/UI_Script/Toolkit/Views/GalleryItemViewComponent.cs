/*
 * A gallery tile view bound to a UI Toolkit element tree. The constructor resolves the named child
 * elements, turns the two buttons' clicks into events, and applies the initial data. Every Data
 * assignment rewrites both labels, the thumbnail and three USS classes on the root element, so the
 * whole tile is redrawn from one struct value. The nested Factory lets Zenject create tiles from
 * initialization data.
 */
using System;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A gallery tile: thumbnail, name, like count and a heart that shows whether the user likes it.
    /// </summary>
    public class GalleryItemViewComponent : IGalleryItemViewComponent
    {
        /// <summary>
        /// USS class names that the Data setter toggles on the root element; stylesheets must use
        /// these same strings.
        /// </summary>
        public const string LikedClassName = "gallery-item--liked";
        public const string LoadingClassName = "item--loading";
        public const string NotDownloadableClassName = "gallery-item--view-only";

        private IGalleryItemViewComponent.InitializationData _data;

        [VisualElementReference]
        public Button ImageButton { get; private set; }

        [VisualElementReference]
        public VisualElement ThumbnailImage { get; private set; }

        [VisualElementReference]
        public Label NameLabel { get; private set; }

        [VisualElementReference]
        public Button LikeButton { get; private set; }

        [VisualElementReference]
        public Label LikeCountLabel { get; private set; }

        public GalleryItemViewComponent(VisualElement rootElement, IGalleryItemViewComponent.InitializationData data)
        {
            RootElement = rootElement;
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            // The lambdas read the events at click time, so subscribers added after construction
            // are still called.
            ImageButton.clicked += () => ImageButtonPressed?.Invoke();
            LikeButton.clicked += () => LikeButtonPressed?.Invoke();
            // Assigned last, because the setter writes to elements that the reference lookup fills
            // in.
            Data = data;
        }

        public VisualElement RootElement { get; }

        public event Action LikeButtonPressed;

        public event Action ImageButtonPressed;

        public IGalleryItemViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                NameLabel.text = _data.Name;
                NameLabel.tooltip = _data.Name;
                LikeCountLabel.text = _data.LikeCount.ToString();
                // A null thumbnail clears the background with StyleKeyword.Null instead of leaving
                // the previous image in place.
                ThumbnailImage.style.backgroundImage = _data.Thumbnail != null ? new StyleBackground(_data.Thumbnail) : new StyleBackground(StyleKeyword.Null);
                // The loading class is present exactly while no thumbnail is set, for example
                // until a downloaded image is assigned.
                RootElement.SetContainsClass(LoadingClassName, _data.Thumbnail == null);
                RootElement.SetContainsClass(LikedClassName, _data.IsLikedByMe);
                RootElement.SetContainsClass(NotDownloadableClassName, !_data.IsDownloadable);
            }
        }

        public class Factory : PlaceholderFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent>
        {
        }
    }
}
