/*
 * Wraps a UI Toolkit element as one image slide. Clicks raise Clicked, and setting Data shows the
 * texture as the background and flags loading while there is none. IsCurrent toggles a class that
 * marks the selected slide. Zenject's placeholder factory builds a slide from its data, so the
 * slide can serve as a list item.
 */
using System;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Components
{
    /// <summary>
    /// An image in a strip: its texture as the background, loading until it has one.
    /// </summary>
    public class ImageSlideViewComponent : IImageSlideViewComponent
    {
        public const string CurrentClassName = "slide--current";
        public const string LoadingClassName = "item--loading";

        private ImageSlideData _data;
        private bool _isCurrent;

        public ImageSlideViewComponent(VisualElement rootElement, ImageSlideData data)
        {
            RootElement = rootElement;
            // ClickEvent bubbles, so clicks on child elements also raise Clicked.
            RootElement.RegisterCallback<ClickEvent>(_ => Clicked?.Invoke());
            Data = data;
        }

        public VisualElement RootElement { get; }

        public event Action Clicked;

        public ImageSlideData Data
        {
            get => _data;
            set
            {
                _data = value;
                // The Null keyword clears the inline background, so the stylesheet's background
                // applies while the texture is missing.
                RootElement.style.backgroundImage = _data.Texture != null ? new StyleBackground(_data.Texture) : new StyleBackground(StyleKeyword.Null);
                // The loading class is on exactly while the texture is null, so a later set with a
                // texture removes it.
                RootElement.EnableInClassList(LoadingClassName, _data.Texture == null);
            }
        }

        public bool IsCurrent
        {
            get => _isCurrent;
            set
            {
                _isCurrent = value;
                // Field and class are updated together, so the getter matches what is shown.
                RootElement.EnableInClassList(CurrentClassName, value);
            }
        }

        /// <summary>
        /// Implements Zenject's IFactory for slide data, so it can be passed as a ListViewComponent
        /// item factory.
        /// </summary>
        public class Factory : PlaceholderFactory<ImageSlideData, ImageSlideViewComponent>
        {
        }
    }
}
