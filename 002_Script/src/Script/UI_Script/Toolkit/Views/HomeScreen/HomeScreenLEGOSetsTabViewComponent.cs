/*
 * Drives a home-screen tab that lists sets in a wrapping virtual list, with category, sort,
 * completeness and search filters. The constructor resolves the tab's UI elements from the root
 * element and creates one observable value per filter. It then wires a two-way sync: UI controls
 * write into the observables, and their ValueChanged handlers push the values back into the
 * controls. An outside owner reads the filters and listens to the reset, load-more, sign-in and
 * refresh events, then reports back through TotalResultCount, IsLoadingResults and IsMissingLogin,
 * whose setters redraw the result text and the loading footer. Main categories appear as radio
 * buttons and extra categories in a searchable dropdown, whose button shows the selection whenever
 * it is not a radio-button category.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Script.Services;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenLEGOSetsTabViewComponent : IHomeScreenLEGOSetsTabViewComponent
    {
        /// <summary>
        /// Zenject placeholder factory: the caller supplies only the root VisualElement to Create,
        /// and the container injects the remaining constructor arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent>
        {
        }
        
        #region Constants

        public const string ClassNameCategoryRadioButton                    = "gallery-category-button";
        /// <summary>
        /// Added to the category dropdown button while the selected category is not one of the main
        /// radio-button categories.
        /// </summary>
        public const string ClassNameCategoryDropdownButtonActive           = "gallery-category-button--active";

        /// <summary>
        /// N0 adds group separators and no decimals, so 1234 renders as "1,234 results" in an
        /// English culture; the b tags are rich-text markup for the label.
        /// </summary>
        public const string TextTemplateResultCountHasResults               = "<b>{0:N0} results</b>";
        public const string TextTemplateResultCountNoResultsNoSearch        = "0 results";
        public const string TextTemplateResultCountNoResultsWithSearch      = "0 search results for \"<b>{0}</b>\"";
        public const string TextTemplateResultCountInProgress               = "Fetching results...";

        public const string TextResultDescriptionNoResultsSuffix            = "Try adjusting your search or filters to find what you're looking for.";
        /// <summary>
        /// Built by constant concatenation, so the shared suffix appears in both no-results
        /// descriptions.
        /// </summary>
        public const string TextTemplateResultDescriptionNoResultsNoSearch  = "No results for given filters. " + TextResultDescriptionNoResultsSuffix;
        public const string TextTemplateResultDescriptionNoResultsWithSearch= "No results for \"<b>{0}</b>\". " + TextResultDescriptionNoResultsSuffix;
        public const string TextTemplateResultDescriptionNotLoggedIn        = "Please sign into your PriviNex account to view this category.";

        public const string SortTypeSetNameDisplayName                      = "Set name";
        public const string SortTypePartCountDisplayName                    = "Part count";
        public const string SortTypeReleaseYearDisplayName                  = "Release year";

        #endregion

        #region RootElement Access

        public VisualElement RootElement { get; }

        #endregion

        #region Private Attributes
        
        private readonly LEGOSetItemViewComponent.Factory           _setItemFactory;
        private readonly ISearchableDropdownMenu.Factory            _dropdownFactory;
        
        private string[]                                            _mainCategories;
        private string[]                                            _extraCategories;

        /// <summary>
        /// Captured in the constructor before any selection rewrites the button text, and restored
        /// whenever the selected category is a main category.
        /// </summary>
        public readonly string                                      DropdownButtonInitialText;

        /// <summary>
        /// Null means the count is not known yet: the label shows the in-progress text and the
        /// load-more footer stays visible.
        /// </summary>
        private int?                                                _totalResultCount;
        private bool                                                _isLoadingResults;
        private bool                                                _isMissingLogin;
        private bool                                                _showRefreshButton;

        // MainCategory
        private readonly Dictionary<string, RadioButton>            _categoryRadioButtons = new Dictionary<string, RadioButton>();

        #endregion
        
        #region Writable progressive properties

        [VisualElementReference("")]
        public ScrollView LEGOSetsScrollView { get; private set; }

        [VisualElementReference("")]
        public GroupBox CategoryGroupBox { get; private set; }

        [VisualElementReference("")]
        public DropdownMenuButton CategoryDropdownButton { get; private set; }

        [VisualElementReference("")]
        public DropdownMenuButton SortDropdown { get; private set; }

        [VisualElementReference("")]
        public Toggle CompleteSetsToggle { get; private set; }

        [VisualElementReference("")]
        public VisualElement MissingPartTooltipElement { get; private set; }

        [VisualElementReference("")]
        public TextField SearchField { get; private set; }

        [VisualElementReference("")]
        public Label ModelCountLabel { get; private set; }

        [VisualElementReference("")]
        public Label ResultDescriptionLabel { get; private set; }

        [VisualElementReference("")]
        public Button ClearSearchButton { get; private set; }

        [VisualElementReference("")]
        public Button ResetFiltersButton { get; set; }

        [VisualElementReference("")] 
        public Button LEGOSetsTabSignInButton { get; set; }

        [VisualElementReference("")]
        public Button RefreshButton { get; set; }

        [VisualElementReference("")]
        public VisualElement LoadMoreResultsElement { get; private set; }

        [VisualElementReference("")]
        public Button LoadMoreResultsButton { get; private set; }

        [VisualElementReference("")]
        public VisualElement ResultsLoadingSpinner { get; private set; }

        [VisualElementReference("")]
        public VisualElement NoResultsDisplay { get; private set; }

        #endregion

        #region Readonly properties

        /// <summary>
        /// Each assignment rebuilds all radio buttons, so the array must not be null because
        /// RebuildMainCategories enumerates it.
        /// </summary>
        public string[] MainCategories
        {
            get => _mainCategories;

            set
            {
                _mainCategories = value;
                RebuildMainCategories();
            }
        }

        /// <summary>
        /// Null or an empty array removes the dropdown button from the layout; any entries put it
        /// back in the category group.
        /// </summary>
        public string[] ExtraCategories
        {
            get => _extraCategories;

            set
            {
                _extraCategories = value;
                UpdateCategoryDropdown();
            }
        }
        
        public IObservableValue<string> SelectedCategoryFilter { get; }

        public IObservableValue<LEGOSetSortTypeDTO> SelectedSortType { get; }

        public IObservableValue<SortOrderDTO> SelectedSortOrder { get; }

        public IObservableValue<bool> SelectedCompleteFilter { get; }

        public IObservableValue<string> SearchText { get; }

        #endregion
        
        #region List Views

        /// <summary>
        /// Explicit interface member that exposes the concrete wrapping list through the
        /// interface's virtual list type.
        /// </summary>
        IVirtualListViewComponent<ILEGOSetItemViewComponent> IHomeScreenLEGOSetsTabViewComponent.LEGOSetItems => LEGOSetItems;
        public WrappingVirtualListViewComponent<ILEGOSetItemViewComponent, LEGOSetItemViewComponent> LEGOSetItems { get; }

        #endregion
        
        #region Writable setting properties

        /// <summary>
        /// The nullable comparison also treats null == null as equal, so reassigning the same
        /// count, known or unknown, skips both redraws.
        /// </summary>
        public int? TotalResultCount
        {
            get => _totalResultCount;

            set
            {
                if (_totalResultCount == value)
                    return;
                _totalResultCount = value;

                UpdateResultText();
                UpdateLoadingState();
            }
        }

        /// <summary>
        /// No equality guard, so every assignment reapplies the footer visibility.
        /// </summary>
        public bool IsLoadingResults
        {
            get => _isLoadingResults;

            set
            {
                _isLoadingResults = value;

                UpdateLoadingState();
            }
        }

        /// <summary>
        /// Only the result text is redrawn, and the sign-in message appears only while
        /// TotalResultCount is exactly 0.
        /// </summary>
        public bool IsMissingLogin
        {
            get => _isMissingLogin;

            set
            {
                _isMissingLogin = value;

                UpdateResultText();
            }
        }
        
        /// <summary>
        /// Toggles display directly, so RefreshButton must already be resolved by the constructor.
        /// </summary>
        public bool ShowRefreshButton
        {
            get => _showRefreshButton;

            set
            {
                _showRefreshButton = value;

                RefreshButton.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        #endregion
        
        #region Events
        public event Action ResetFiltersRequested;
        public event Action LoadMoreResultsRequested;
        public event Action SignInRequested;
        public event Action RefreshRequested;

        #endregion

        /// <summary>
        /// Order matters here: element references must be resolved before the dropdown text is read
        /// and before the list wraps LEGOSetsScrollView, and the handlers are subscribed only after
        /// the controls receive their initial values.
        /// </summary>
        public HomeScreenLEGOSetsTabViewComponent(VisualElement rootElement,
            LEGOSetItemViewComponent.Factory setItemFactory,
            ISearchableDropdownMenu.Factory dropdownFactory,
            ITooltipService tooltipService,
            IScrollSettings scrollSettings)
        {
            // Setup visual element references.
            RootElement = rootElement;
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            
            // Setup writable properties
            _setItemFactory = setItemFactory;
            _dropdownFactory = dropdownFactory;
            DropdownButtonInitialText = CategoryDropdownButton.Text;

            // The list builds its item views on demand through CreateListViewItem, using the item
            // size and spacing defined on HomeScreenView.
            LEGOSetItems = new WrappingVirtualListViewComponent<ILEGOSetItemViewComponent, LEGOSetItemViewComponent>(LEGOSetsScrollView, LEGOSetsScrollView.contentContainer, HomeScreenView.GalleryItemSizing, HomeScreenView.GalleryItemSpacingVector, CreateListViewItem);
            LEGOSetItems.ScrollView.MouseWheelScrollSize = scrollSettings.ScrollSpeed;

            SelectedCategoryFilter  = new ObservableValue<string>(string.Empty);
            SelectedSortType        = new ObservableValue<LEGOSetSortTypeDTO>();
            SelectedSortOrder       = new ObservableValue<SortOrderDTO>();
            SelectedCompleteFilter  = new ObservableValue<bool>();
            SearchText              = new ObservableValue<string>(string.Empty);

            // Call bound property handlers to set initial UI state
            SortDropdown.Text = SortTypeValueToDisplayName(SelectedSortType.Value);
            // Set directly because the ValueChanged handlers are not subscribed yet, so nothing
            // else would copy the default filter values into the controls.
            CompleteSetsToggle.value = SelectedCompleteFilter.Value;

            MissingPartTooltipElement.AddManipulator(new StudioTooltipManipulator(tooltipService));

            // From here on, any change to a filter, whether made by the UI or by the owner, is
            // mirrored back into its control.
            SelectedCategoryFilter.ValueChanged += HandleSelectedCategoryFilterValueChanged;
            SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedCompleteFilter.ValueChanged += HandleSelectedCompleteFilterValueChanged;
            SearchText.ValueChanged += HandleSearchTextChanged;

            // The buttons receive builder callbacks instead of prebuilt menus, so each menu is
            // built from the current categories and selection.
            CategoryDropdownButton.CreateMenuCallback = CreateCategoryDropdownMenu;
            SortDropdown.CreateMenuCallback = CreateSortDropdownMenu;

            // The round trip field to SearchText and back to the field ends because UI Toolkit
            // fields send a ChangeEvent only when the assigned value differs from the current one.
            SearchField.RegisterCallback<ChangeEvent<string>>(HandleSearchFieldChange);
            
            CompleteSetsToggle.RegisterCallback<ChangeEvent<bool>>(HandleCompleteSetsToggleChange);
            
            ClearSearchButton.clicked += HandleClickClearSearchButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;
            LoadMoreResultsButton.clicked += HandleClickLoadMoreResultsButton;
            LEGOSetsTabSignInButton.clicked += HandleSignInButtonClicked;
            RefreshButton.clicked += HandleClickRefreshButton;
            // Shows the link cursor while the pointer is over the refresh button.
            RefreshButton.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));

            // Ensure the radio buttons are empty in case of any unity bugs adding objects already in the editor
            CategoryGroupBox.Clear();
            
            // The font size of the radio buttons has to be changed before the first layout, because otherwise they
            // can't be resized correctly.
            rootElement.RegisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            
            // With the count still null, the label reads "Fetching results..." and the load-more
            // footer is shown.
            UpdateResultText();
            UpdateLoadingState();
        }
        

        #region Event Handlers
        /// <summary>
        /// Runs once: it unregisters itself on the first geometry change and starts the size fix
        /// without awaiting it.
        /// </summary>
        private void HandleRootElementGeometryChanged(GeometryChangedEvent evt)
        {
            RootElement.UnregisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            FixRadioButtonSize().Forget();
        }

        /// <summary>
        /// Makes every label bold and yields so layout measures the bold width, then pins each
        /// label to that measured width and clears the font override. The label width then no
        /// longer changes with its font weight. It covers only the buttons present at the first
        /// layout.
        /// </summary>
        private async UniTask FixRadioButtonSize()
        {
            // Unity recalculates the min width of a VisualElement as soon as its font style is changed.
            // However, changing the font style first and then updating the width is the only way to make the radio button sizes work.
            foreach (var keyValuePair in _categoryRadioButtons)
            {
                keyValuePair.Value.Q<Label>().style.unityFontStyleAndWeight = FontStyle.Bold;
            }
            //Required to allow unity to recalculate the element sizes
            await UniTask.Yield();
            foreach (var keyValuePair in _categoryRadioButtons)
            {
                var label = keyValuePair.Value.Q<Label>();
                // layout.width holds the bold measurement here because the yield above gave layout
                // a pass to run.
                label.style.width = label.layout.width;
                label.style.unityFontStyleAndWeight = StyleKeyword.Null;
            }
        }
        
        
        /// <summary>
        /// The factory's parameter is passed as its default value.
        /// </summary>
        private LEGOSetItemViewComponent CreateListViewItem() => _setItemFactory.Create(default);

        /// <summary>
        /// Clearing the group box also detaches the dropdown button, so UpdateCategoryDropdown at
        /// the end re-adds it after the new radio buttons.
        /// </summary>
        private void RebuildMainCategories()
        {
            CategoryGroupBox.Clear();
            _categoryRadioButtons.Clear();

            foreach (var category in MainCategories)
            {
                var radioButton = new RadioButton();
                // The new button is checked only if its name equals the current filter, so a
                // rebuild keeps the selection visible.
                radioButton.value = SelectedCategoryFilter.Value == category;
                radioButton.text = category;
                radioButton.AddToClassList(ClassNameCategoryRadioButton);
                // Per-category style class, for example "New Sets" becomes
                // "gallery-category-button--new-sets".
                radioButton.AddToClassList($"gallery-category-button--{category.ToLower().Replace(' ', '-')}");
                var constFilter = category;
                // A click sets only the filter; HandleSelectedCategoryFilterValueChanged then sets
                // every radio button's checked state.
                radioButton.RegisterCallback<ClickEvent>(e =>
                {
                    SelectedCategoryFilter.Value = constFilter;
                });
                
                CategoryGroupBox.Add(radioButton);
                // With duplicate names, both buttons stay in the group box but the dictionary
                // keeps only the last one.
                _categoryRadioButtons[category] = radioButton;
            }

            UpdateCategoryDropdown();
        }
        
        private void UpdateCategoryDropdown()
        {
            // For a null array the null-conditional yields a null length, and null > 0 is false,
            // so the dropdown is hidden.
            var showDropdownCategories = ExtraCategories?.Length > 0;
            // The parent check keeps the button from being added twice; Add places it after the
            // radio buttons.
            if (showDropdownCategories && CategoryDropdownButton.parent != CategoryGroupBox)
            {
                CategoryGroupBox.Add(CategoryDropdownButton);
            }
            else if (!showDropdownCategories && CategoryDropdownButton.parent != null)
            {
                CategoryDropdownButton.parent.Remove(CategoryDropdownButton);
            }
        
            var containsCategory = _categoryRadioButtons.ContainsKey(SelectedCategoryFilter.Value);
            // For example, with main categories "All" and "New" and the filter "Space", the button
            // reads "Space" and gets the active class; with "New" it shows the initial text.
            CategoryDropdownButton.Text = containsCategory ? DropdownButtonInitialText : SelectedCategoryFilter.Value;
            CategoryDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !containsCategory);

        }

        /// <summary>
        /// Builds a searchable menu of the extra categories with the current one checked; picking
        /// an item sets the category filter.
        /// </summary>
        private IDropdown CreateCategoryDropdownMenu()
        {
            var dropdown = _dropdownFactory.Create();
            dropdown.SearchTextPlaceholder = "Search themes";
            dropdown.ScrollToFirstCheckedItem = true;

            if (ExtraCategories != null)
            {
                foreach (var category in ExtraCategories)
                {
                    dropdown.AddItem(category, SelectedCategoryFilter.Value == category, () => { SelectedCategoryFilter.Value = category; });
                }
            }

            return dropdown;
        }

        /// <summary>
        /// Two sections, sort type and sort order, each bound to its observable. The order arrays
        /// set the item order, and the display-name functions supply the labels.
        /// </summary>
        private IDropdown CreateSortDropdownMenu()
        {
            var dropdown = new GenericDropdownMenuWrapper(SortDropdown);
            dropdown.AddDisabledItem("SORT BY");
            dropdown.AddMenuItems(SelectedSortType, SortTypeOrder, SortTypeValueToDisplayName);
            dropdown.AddSeparator(null);
            dropdown.AddDisabledItem("ORDER");
            dropdown.AddMenuItems(SelectedSortOrder, SortOrderOrder, SortOrderValueToDisplayName);
            return dropdown;
        }

        private void HandleSearchFieldChange(ChangeEvent<string> evt)
        {
            SearchText.Value = evt.newValue;
        }
        
        private void HandleCompleteSetsToggleChange(ChangeEvent<bool> evt)
        {
            SelectedCompleteFilter.Value = evt.newValue;
        }

        private void HandleClickClearSearchButton()
        {
            // Only the observable is cleared; HandleSearchTextChanged then empties the field.
            SearchText.Value = string.Empty;
        }

        private void HandleClickResetFiltersButton()
        {
            ResetFiltersRequested?.Invoke();
        }

        private void HandleClickLoadMoreResultsButton()
        {
            LoadMoreResultsRequested?.Invoke();
        }

        private void HandleSignInButtonClicked()
        {
            SignInRequested?.Invoke();
        }

        private void HandleClickRefreshButton()
        {
            RefreshRequested?.Invoke();
        }

        /// <summary>
        /// Checks the radio button whose key equals the new value and unchecks all others. If none
        /// matches, the value must be an extra category, so the dropdown button shows its name and
        /// gets the active class.
        /// </summary>
        private void HandleSelectedCategoryFilterValueChanged(string oldValue, string newValue)
        {
            var containsCategory = false;
            foreach (var keyValuePair in _categoryRadioButtons)
            {
                var isSelected = keyValuePair.Key == newValue;
                keyValuePair.Value.value = isSelected;
                if (isSelected)
                {
                    containsCategory = true;
                }
            }
            
            CategoryDropdownButton.Text = containsCategory ? DropdownButtonInitialText : newValue;
            CategoryDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !containsCategory);
        }

        private void HandleSelectedSortTypeValueChanged(LEGOSetSortTypeDTO oldValue, LEGOSetSortTypeDTO newValue)
        {
            SortDropdown.Text = SortTypeValueToDisplayName(newValue);
        }

        private void HandleSelectedCompleteFilterValueChanged(bool oldValue, bool newValue)
        {
            CompleteSetsToggle.value = newValue;
        }

        private void HandleSearchTextChanged(string oldValue, string newValue)
        {
            // A null search text is shown as an empty field.
            SearchField.value = newValue ?? string.Empty;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Cases are tested in order: unknown count, positive count, then zero results split into
        /// missing login, active search, or plain filters. The description label and the three
        /// buttons change only in the zero-result branches, and a negative count also falls into
        /// those branches.
        /// </summary>
        private void UpdateResultText()
        {
            // The no-results panel and the list swap only when the count is exactly 0; an unknown
            // count keeps the list visible.
            NoResultsDisplay.style.display    = _totalResultCount == 0 ? DisplayStyle.Flex : DisplayStyle.None;
            LEGOSetItems.ScrollView.VisualElement.style.display    = _totalResultCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;
            
            if (!_totalResultCount.HasValue)
            {
                ModelCountLabel.text = TextTemplateResultCountInProgress;
            }
            else if (_totalResultCount > 0)
            {
                ModelCountLabel.text = string.Format(TextTemplateResultCountHasResults, _totalResultCount.Value);
            }
            else if (_isMissingLogin)
            {
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNotLoggedIn;
                ClearSearchButton.style.display = DisplayStyle.None;
                ResetFiltersButton.style.display = DisplayStyle.None;
                LEGOSetsTabSignInButton.style.display = DisplayStyle.Flex;
            }
            else if (!string.IsNullOrEmpty(SearchText.Value))
            {
                // For the search "castle" this reads 0 search results for "castle", with the term
                // in bold.
                ModelCountLabel.text = string.Format(TextTemplateResultCountNoResultsWithSearch, SearchText.Value);
                ResultDescriptionLabel.text = string.Format(TextTemplateResultDescriptionNoResultsWithSearch, SearchText.Value);
                ClearSearchButton.style.display = DisplayStyle.Flex;
                ResetFiltersButton.style.display = DisplayStyle.Flex;
                LEGOSetsTabSignInButton.style.display = DisplayStyle.None;
            }
            else
            {
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNoResultsNoSearch;
                ClearSearchButton.style.display = DisplayStyle.None;
                ResetFiltersButton.style.display = DisplayStyle.Flex;
                LEGOSetsTabSignInButton.style.display = DisplayStyle.None;
            }
        }
        
        private void UpdateLoadingState()
        {
            // The footer shows while loading, while the total is unknown, or while fewer items are
            // loaded than the total. For example, 40 of 100 shows it and 100 of 100 with no load
            // running hides it.
            var showLoadMoreResultsElement = _isLoadingResults || !_totalResultCount.HasValue || LEGOSetItems.ItemCount < _totalResultCount;
            LoadMoreResultsElement.style.display = showLoadMoreResultsElement ? DisplayStyle.Flex : DisplayStyle.None;
            // The load-more button and the spinner are mutually exclusive, switched only by the
            // loading flag.
            LoadMoreResultsButton.style.display = _isLoadingResults ? DisplayStyle.None : DisplayStyle.Flex;
            ResultsLoadingSpinner.style.display = _isLoadingResults ? DisplayStyle.Flex : DisplayStyle.None;
        }

        #endregion

        /// <summary>
        /// Any value outside the three handled sort types maps to an empty label.
        /// </summary>
        public static string SortTypeValueToDisplayName(LEGOSetSortTypeDTO value) => value switch
        {
            LEGOSetSortTypeDTO.SET_NAME => SortTypeSetNameDisplayName,
            LEGOSetSortTypeDTO.PART_COUNT => SortTypePartCountDisplayName,
            LEGOSetSortTypeDTO.RELEASE_YEAR => SortTypeReleaseYearDisplayName,
            _ => string.Empty
        };

        public static string SortOrderValueToDisplayName(SortOrderDTO value) => value switch
        {
            SortOrderDTO.ASCENDING => "Ascending",
            SortOrderDTO.DESCENDING => "Descending",
            _ => string.Empty
        };

        /// <summary>
        /// Menu order is name, release year, part count, which differs from the order of the
        /// display-name constants.
        /// </summary>
        public static readonly LEGOSetSortTypeDTO[] SortTypeOrder = { LEGOSetSortTypeDTO.SET_NAME, LEGOSetSortTypeDTO.RELEASE_YEAR, LEGOSetSortTypeDTO.PART_COUNT };
        public static readonly SortOrderDTO[] SortOrderOrder = { SortOrderDTO.ASCENDING, SortOrderDTO.DESCENDING };
    }
}
