/*
 * Shows an ImageSlideData texture as the background of a supplied element. While the texture is
 * null, the element carries the item--loading class.
 */
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class MainImageViewComponent : IDataViewComponent<ImageSlideData>
    {
        private ImageSlideData _data;
        public ImageSlideData Data
        {
            get => _data;
            set
            {
                // Each assignment replaces the background and updates the loading class, so
                // assigning a null texture clears the image.
                _data = value;
                _imageElement.style.backgroundImage = new StyleBackground(_data.Texture);
                VisualElementUtility.SetContainsClass(_imageElement, "item--loading", _data.Texture == null);
            }
        }
        
        private readonly VisualElement _imageElement;
        public MainImageViewComponent(VisualElement imageElement)
        {
            _imageElement = imageElement;
        }
    }
}
