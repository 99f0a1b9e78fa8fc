/*
 * Base card for one model item. It wires the image button to ImageButtonPressed and a tooltip to
 * the name label, then lets UpdateUI copy the current data into the elements. Derived cards
 * override UpdateUI, call the base first and then fill their own labels. The constructor stores
 * the data without refreshing, leaving the first refresh to Zenject's method injection.
 */
using System;
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Component base that displays the name and thumbnail of a model item. The child elements are looked up
    /// by name once, so repeated queries on the visual element are not needed.
    /// </summary>
    /// <remarks>
    /// Setting <see cref="Data"/> refreshes the view through <see cref="UpdateUI"/>.
    /// </remarks>
    public abstract class ModelItemViewComponent<T> : IModelItemViewComponent<T> where T : struct, IModelItemViewComponent<T>.IData
    {
        private const string k_ImageButtonName = "ImageButton";
        private const string k_ThumbnailImageName = "ThumbnailImage";
        private const string k_NameLabelName = "NameLabel";
        private const string k_LoadingSpinnerName = "LoadingSpinner";

        public const string LoadingClassName = "item--loading";
        public const string NoThumbnailClassName = "file-card--no-thumbnail";

        /// <summary>
        /// Created once in the constructor with the initial name; UpdateUI keeps its text matching
        /// later names.
        /// </summary>
        private readonly StudioTooltipManipulator _tooltipManipulator;

        private T _data;


        public VisualElement RootElement { get; }
        
        public Button ImageButton { get; }
        
        public VisualElement ThumbnailImage { get; }
        
        public Label NameLabel { get; }
        
        public event Action ImageButtonPressed;
        
        public T Data
        {
            get => _data;
            set
            {
                // T is a struct, so a change means assigning a whole new value, and every
                // assignment refreshes even if nothing differs.
                _data = value;  
                
                UpdateUI();
            }
        }

        protected virtual bool UseLoadingClass => true;


        public ModelItemViewComponent(VisualElement rootElement, T data, ITooltipService tooltipService)
        {
            RootElement = rootElement;
            ImageButton = rootElement.Q<Button>(k_ImageButtonName);
            ThumbnailImage = rootElement.Q<VisualElement>(k_ThumbnailImageName);
            NameLabel = rootElement.Q<Label>(k_NameLabelName);
                
            ImageButton.clicked += OnImageButtonPressed;

            _tooltipManipulator = new StudioTooltipManipulator(tooltipService, data.Name, default(KeyboardShortcutItemT), ExternalLinkKeyEnum.None, 0.5f, false);
            
            NameLabel.AddManipulator(_tooltipManipulator);

            _data = data;
        }

        private void OnImageButtonPressed()
        {
            ImageButtonPressed?.Invoke();
        }

        /// <summary>
        /// Inject makes a container-built instance run UpdateUI after construction, so derived
        /// constructors have finished their element lookups before the first refresh.
        /// </summary>
        [Inject]
        protected virtual void UpdateUI()
        {
            NameLabel.text = _data.Name;
            _tooltipManipulator.TooltipText = _data.Name;

            Texture icon = _data.Thumbnail;
            // The explicit != null uses Unity's object check, so a destroyed texture falls through
            // to the empty branch.
            if(icon is Texture2D icon2d && icon2d != null)
            {
                ThumbnailImage.style.backgroundImage = new StyleBackground(icon2d);
                // The button background takes the colour of the thumbnail's top-left pixel,
                // because y counts up from the bottom in Unity textures; a texture 128 high
                // samples (0, 127).
                ImageButton.style.backgroundColor = new StyleColor(icon2d.GetPixel(0, _data.Thumbnail.height - 1));
            }
            else if( icon is RenderTexture iconRT)
            {
                ThumbnailImage.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(iconRT));
                // StyleKeyword.Null drops the inline value so the stylesheet value applies again.
                ImageButton.style.backgroundColor = new StyleColor(StyleKeyword.Null);
            }
            else
            {
                ThumbnailImage.style.backgroundImage = new StyleBackground(StyleKeyword.Null);
                ImageButton.style.backgroundColor = new StyleColor(StyleKeyword.Null);
            }

            if (UseLoadingClass)
            {
                // A missing thumbnail marks the card as loading only when UseLoadingClass is true;
                // the no-thumbnail class is set either way.
                RootElement.SetContainsClass(LoadingClassName, _data.Thumbnail == null);
            }

            RootElement.SetContainsClass(NoThumbnailClassName, _data.Thumbnail == null);
        }
    }
}
