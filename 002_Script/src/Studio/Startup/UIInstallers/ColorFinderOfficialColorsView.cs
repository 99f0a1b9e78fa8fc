/*
 * Popup view for browsing official colors: it builds one tile per color, grouped into one foldout
 * per color type, and passes user input on as events for search text, Enter to confirm, the legacy
 * toggle, color-family radio buttons, tile clicks and closing. The constructor adds a tooltip to
 * the legacy help element, applies the scroll speed, binds the UI events and then closes, so the
 * view starts hidden. Show creates an overlay shadow and focuses the search field; Close disposes
 * that shadow, hides the view and raises OnClosed. ShowFiltered sorts the given list, hides every
 * tile, shows and reorders the listed ones, then hides foldouts with no visible tile. Three
 * dictionaries tie colors to tiles, color types to foldouts and foldouts to their tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.PartnerTool.UI.ColorFinderOfficialColors;
using Script.UI_Script.Toolkit.Views;
using Studio.DataModel.Info;
using Script.Services;
using Studio.UI;
using Script.UI_Script.Toolkit;
using Studio.View.Overlay;
using UnityEngine.UIElements;
using Foldout = UnityEngine.UIElements.Foldout;

namespace Studio.Startup.UIInstallers
{
    public class ColorFinderOfficialColorsView : PopupView, IColorFinderOfficialColorsView
    {
        /// <summary>
        /// Tag given to the overlay shadow created in Show.
        /// </summary>
        const string k_PopupDialogTag = "PopUpDialog";

        private readonly IOverlayShadowRoot _shadowRoot;
        /// <summary>
        /// Set only between Show and Close; Close disposes and clears it, so closing an already
        /// hidden view touches no shadow.
        /// </summary>
        private IOverlayShadow _shadow;

        public event Action OnClosed;
        public event Action<bool> OnShowLegacyChanged;
        public event Action OnSearchConfirm;
        public event Action<string> OnSearchChanged;
        public event Action<StudioColorFamily> OnColorFamilyChanged;
        public event Action<StudioColor> OnColorSelected;

        /// <summary>
        /// Maps each added color to its tile; ShowFiltered looks up listed colors here.
        /// </summary>
        readonly Dictionary<StudioColor, ColorFinderColorTile> _colorTileDic = new();
        readonly Dictionary<ColorType, Foldout> _categoryFoldoutDic = new();
        /// <summary>
        /// Tiles per foldout, kept so ShowFiltered can tell whether a group has any visible tile.
        /// </summary>
        readonly Dictionary<Foldout, List<ColorFinderColorTile>> _foldoutDic = new();

        public ColorFinderOfficialColorsView(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, IScrollSettings scrollSettings, ITooltipService tooltipService) : base(viewRoot, shadowRoot)
        {
            _shadowRoot = shadowRoot;

            var popOver = new StudioTooltipManipulator(tooltipService);
            VisualElement legacyColorHoverHelp = this.VisualElement.Q<VisualElement>("LegacyColorHoverHelp");
            legacyColorHoverHelp.AddManipulator(popOver);
            
            ScrollView colorsScrollView = this.VisualElement.Q<ScrollView>("ColorsScrollView");
            colorsScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            BindUiEvents();
            // Starts hidden; no handler can be attached during construction, so this OnClosed
            // reaches no one.
            Close();
        }

        void BindUiEvents()
        {
            TextField searchField = VisualElement.Q<TextField>("SearchField");
            searchField.RegisterValueChangedCallback(evt => OnSearchChanged?.Invoke(evt.newValue));
            searchField.RegisterCallback<KeyDownEvent>(evt =>
            {
                // Both Enter keys confirm; stopping propagation keeps the key press from reaching
                // parent elements.
                if (evt.keyCode == UnityEngine.KeyCode.Return || evt.keyCode == UnityEngine.KeyCode.KeypadEnter)
                {
                    OnSearchConfirm?.Invoke();
                    evt.StopPropagation();
                }
            });

            Toggle legacyToggle = VisualElement.Q<Toggle>("ShowLegacyToggle");
            legacyToggle.RegisterCallback<ChangeEvent<bool>>(evt => OnShowLegacyChanged?.Invoke(evt.newValue));

            BindColorFamilyChangedEvent("ColorFamilyAll", StudioColorFamily.All);
            BindColorFamilyChangedEvent("ColorFamilyNeutral", StudioColorFamily.Neutral);
            BindColorFamilyChangedEvent("ColorFamilyMagenta", StudioColorFamily.Magenta);
            BindColorFamilyChangedEvent("ColorFamilyRed", StudioColorFamily.Red);
            BindColorFamilyChangedEvent("ColorFamilyOrange", StudioColorFamily.Orange);
            BindColorFamilyChangedEvent("ColorFamilyGreen", StudioColorFamily.Green);
            BindColorFamilyChangedEvent("ColorFamilyCyan", StudioColorFamily.Cyan);
            BindColorFamilyChangedEvent("ColorFamilyBlue", StudioColorFamily.Blue);
            BindColorFamilyChangedEvent("ColorFamilyViolet", StudioColorFamily.Violet);
        }

        private void BindColorFamilyChangedEvent(string elementName, StudioColorFamily colorFamily)
        {
            RadioButton radioButton = VisualElement.Q<RadioButton>(elementName);
            radioButton.RegisterCallback<ChangeEvent<bool>>(evt =>
            {
                // Only a change to checked raises OnColorFamilyChanged; unchecking is ignored.
                if (!evt.newValue) return;
                OnColorFamilyChanged?.Invoke(colorFamily);
            });
        }

        // IView
        // ==============================
        public override void Close()
        {
            _shadow?.Dispose();
            _shadow = null;

            VisualElement.style.display = DisplayStyle.None;
            OnClosed?.Invoke();
        }

        public void Show()
        {
            // Each Show creates a fresh shadow that the next Close disposes.
            _shadow = _shadowRoot.Create(10000, k_PopupDialogTag);
            VisualElement.style.display = DisplayStyle.Flex;
            VisualElement.Q<TextField>("SearchField").Focus();
        }

        public void AddColorTile(StudioColor color)
        {
            var colorTile = new ColorFinderColorTile(color);

            // Dictionary.Add throws for a color equal to one already added, so each color may be
            // added only once.
            _colorTileDic.Add(color, colorTile);

            colorTile.RegisterCallback<ClickEvent>(_ => OnColorSelected?.Invoke(color));

            var colorType = color.ColorType;
            // The first color of a type creates that type's foldout, titled with this color's
            // CategoryName and appended to the scroll view; later colors of the same type reuse
            // it.
            if (!_categoryFoldoutDic.TryGetValue(colorType, out var colorTypeFoldout))
            {
                colorTypeFoldout = new Foldout();
                colorTypeFoldout.text = color.CategoryName;
                colorTypeFoldout.AddToClassList("color-material-foldout");

                VisualElement.Q<VisualElement>("ColorsScrollView").Add(colorTypeFoldout);
                _categoryFoldoutDic.Add(colorType, colorTypeFoldout);
                _foldoutDic.Add(colorTypeFoldout, new List<ColorFinderColorTile>());
            }

            colorTypeFoldout.Add(colorTile);
            _foldoutDic[colorTypeFoldout].Add(colorTile);
        }

        public void ShowFiltered(List<StudioColor> filteredColors, IColorFinderOfficialColorsView.OrderType orderType)
        {
            // Sorts the caller's list in place, so the caller also sees the new order.
            OrderColors(filteredColors, orderType);

            // Hide all tiles
            foreach (var colorTile in _colorTileDic.Values)
            {
                colorTile.style.display = DisplayStyle.None;
            }

            // Show Filtered tiles
            foreach (var filteredColor in filteredColors)
            {
                // Colors never added through AddColorTile are skipped.
                if (_colorTileDic.TryGetValue(filteredColor, out var colorTile))
                {
                    colorTile.style.display = DisplayStyle.Flex;
                    // BringToFront moves the tile to the end of its foldout, and tiles are visited
                    // in sorted order. Example: sorted A then B in one foldout ends with A before
                    // B.
                    colorTile.BringToFront();
                }
            }

            // Hide empty folders
            foreach ((Foldout foldout, List<ColorFinderColorTile> colorTiles) in _foldoutDic)
            {
                // any are filtered
                var isGroupVisible = colorTiles.Any(c => c.style.display == DisplayStyle.Flex);
                // A foldout stays visible when at least one of its tiles is shown.
                foldout.style.display = isGroupVisible ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        private static void OrderColors(List<StudioColor> colorList, IColorFinderOfficialColorsView.OrderType order)
        {
            switch (order)
            {
                case IColorFinderOfficialColorsView.OrderType.Brightness:
                    // Sorted ascending by brightness, darkest first if Brightness grows with
                    // lightness.
                    colorList.Sort((a, b) => a.Brightness.CompareTo(b.Brightness));
                    break;
                case IColorFinderOfficialColorsView.OrderType.ColorCode:
                    colorList.Sort((a, b) => a.LDDColorCode.CompareTo(b.LDDColorCode));
                    break;
                case IColorFinderOfficialColorsView.OrderType.Name:
                    // string.Compare here uses the current culture's ordering of names.
                    colorList.Sort((a, b) => string.Compare(a.ColorName, b.ColorName));
                    break;
                default:
                    // Any order value outside the three handled ones throws before any tile
                    // visibility changes.
                    throw new ArgumentOutOfRangeException(nameof(order), order, "Unknown sorting order");
            }
        }
    }
}
