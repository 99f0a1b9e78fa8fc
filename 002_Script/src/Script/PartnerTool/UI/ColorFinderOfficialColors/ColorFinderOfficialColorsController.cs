/*
 * Presents the official colors in a view that is created on first use, and turns picks into
 * ColorTile selection events. Setting IsHide opens or closes the view. The first open builds it,
 * subscribes to its events, adds every color of the AllColors family and applies the filter. Each
 * change to the search text, the legacy toggle or the family updates one field of a shared filter
 * tuple and recomputes the filtered list. That list goes to the view with a sort order derived
 * from the filter. Confirming a search picks a color only when exactly one color remains.
 */
using System;
using System.Collections.Generic;
using Studio.DataModel.Info;
using Studio.Application.Services;
using Studio.Startup.UIInstallers;

namespace Script.PartnerTool.UI.ColorFinderOfficialColors
{
    public class ColorFinderOfficialColorsController : IColorFinder
    {
        private readonly IColorFinderOfficialColorsView.Factory _viewFactory;
        private readonly IColorLibrary _colorLibrary;

        private readonly List<StudioColor> _colors = new();
        private readonly List<StudioColor> _filteredColors = new();

        private IColorFinderOfficialColorsView _view;
        /// <summary>
        /// The setter does not compare against the current state, so setting false again re-shows
        /// the view and setting true again closes it again.
        /// </summary>
        public bool IsHide
        {
            get => _isHide;
            set
            {
                if (value)
                    Close();
                else
                    Open();
            }
        }
        /// <summary>
        /// Starts hidden. It also becomes true when the view reports that it closed itself.
        /// </summary>
        private bool _isHide = true;

        /// <summary>
        /// Initial filter: no search text, legacy colors hidden, all families shown.
        /// </summary>
        private (string Search, bool ShowLegacy, StudioColorFamily Family) _filterConfig = ("", false, StudioColorFamily.AllColors);

        public event Action onCheapestColorSelected;
        public event ColorFinder.ColorTileDelegate onColorSelected;

        public ColorFinderOfficialColorsController(
                IColorFinderOfficialColorsView.Factory viewFactory,
                IColorLibrary colorLibrary)
        {
            _viewFactory = viewFactory;
            _colorLibrary = colorLibrary;
        }
        /// <summary>
        /// Runs once, on the first open. Tiles for all colors are added here, and later filtering
        /// only passes lists to ShowFiltered.
        /// </summary>
        private void Init()
        {
            _view = _viewFactory.Create();
            _view.OnClosed += () => _isHide = true;
            _view.OnSearchChanged += OnSearchChanged;
            _view.OnShowLegacyChanged += OnShowLegacyChanged;
            _view.OnColorFamilyChanged += OnColorFamilyChanged;
            _view.OnSearchConfirm += OnSearchConfirm;
            _view.OnColorSelected += OnColorSelected;

            _colors.AddRange(_colorLibrary.ColorFamilyDic[StudioColorFamily.AllColors]);
            AddColorsToView();
            ApplyFilter();
        }

        private void OnColorSelected(StudioColor selectedColor)
        {
            // Emits the LDraw color code, while the tile text and the search use the LDD code.
            onColorSelected?.Invoke(new ColorTile(selectedColor.LDrawColorCode));
        }
        private void OnSearchConfirm()
        {
            // Zero or several remaining colors make confirmation do nothing.
            if (_filteredColors.Count != 1)
                return;

            OnColorSelected(_filteredColors[0]);
            Close();
        }
        private void OnColorFamilyChanged(StudioColorFamily family)
        {
            _filterConfig.Family = family;
            ApplyFilter();
        }
        private void OnShowLegacyChanged(bool showLegacy)
        {
            _filterConfig.ShowLegacy = showLegacy;
            ApplyFilter();
        }
        private void OnSearchChanged(string newSearch)
        {
            _filterConfig.Search = newSearch;
            ApplyFilter();
        }
        private void ApplyFilter()
        {
            _filteredColors.Clear();
            foreach (var color in _colors)
            {
                // The checks combine with AND: the family check (skipped for AllColors), then
                // legacy, then text.
                if (_filterConfig.Family != StudioColorFamily.AllColors && !color.IsInColorFamily(_filterConfig.Family))
                    continue;

                // Custom colors count as legacy and are dropped unless ShowLegacy is on.
                if (!_filterConfig.ShowLegacy && color.IsCustomColor)
                    continue;

                if (!string.IsNullOrEmpty(_filterConfig.Search))
                {
                    var isHit = IsTextSearchHit(color, _filterConfig.Search);

                    if (!isHit)
                        continue;
                }

                _filteredColors.Add(color);
            }

            _view.ShowFiltered(_filteredColors, GetOrderTypeForCurrentFilter());
        }

        /// <summary>
        /// Case-insensitive substring match on the name, the category or the LDD code. For example,
        /// the search "21" matches codes 21 and 321, and any name containing "21".
        /// </summary>
        private static bool IsTextSearchHit(StudioColor color, string search)
        {
                if (color.ColorName.Contains(search,StringComparison.OrdinalIgnoreCase) ||
                    color.CategoryName.Contains(search,StringComparison.OrdinalIgnoreCase))
                    return true;

                if (color.LDDColorCode.ToString().Contains(search,StringComparison.OrdinalIgnoreCase))
                    return true;

                return false;
        }

        /// <summary>
        /// A numeric search such as "26" (int.TryParse succeeds) sorts by color code, and other
        /// text sorts by name. With no search, a chosen family sorts by brightness and everything
        /// else sorts by name.
        /// </summary>
        private IColorFinderOfficialColorsView.OrderType GetOrderTypeForCurrentFilter()
        {
            if (!string.IsNullOrEmpty(_filterConfig.Search))
            {
                    var isSearching = int.TryParse(_filterConfig.Search, out _);

                    return isSearching
                            ? IColorFinderOfficialColorsView.OrderType.ColorCode
                            : IColorFinderOfficialColorsView.OrderType.Name;
            }

            if (_filterConfig.Family != StudioColorFamily.AllColors)
                return IColorFinderOfficialColorsView.OrderType.Brightness;


            return IColorFinderOfficialColorsView.OrderType.Name;
        }

        private void Open()
        {
            _isHide = false;

            if (_view == null)
                Init();

            _view?.Show();
        }

        private void Close()
        {
            _isHide = true;
            // Before the first open the view is null, so only the flag changes.
            _view?.Close();
        }
        private void AddColorsToView()
        {
            foreach (var color in _colors)
                _view.AddColorTile(color);
        }
    }
}
