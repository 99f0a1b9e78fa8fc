/*
 * Binds a gallery tab's UI Toolkit tree to a set of observable filter values and exposes the
 * result to outside code. The constructor finds the elements, creates the observables, attaches
 * menu builders and handlers, and then shows an initial "fetching" state. Changes to the
 * observables update the dropdown labels, while clicks and search edits write back into the
 * observables. The TotalModelCount and IsLoadingModels setters decide what the result text, the
 * no-results panel, the load-more button and the spinner show. Category radio buttons are rebuilt
 * from MainCategories, and an activity dropdown is appended to the same group box. Reset and
 * load-more clicks are only raised as events for listeners to act on.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// Holds no data of its own beyond view state; listeners read the observables and events and
    /// push counts and lists back in.
    /// </summary>
    public class HomeScreenGalleryTabViewComponent : IHomeScreenGalleryTabViewComponent
    {
        /// <summary>
        /// Added to the activity dropdown while the selected category matches none of the radio
        /// buttons, for example when an activity is selected.
        /// </summary>
        public const string ClassNameCategoryDropdownButtonActive = "gallery-category-button--active";

        public const string CategoryFilterActivitiesDisplayName = "Activities";

        public const string VisibilityFilterHeader = "SHOW";
        public const string VisibilityFilterAllDesignsDisplayName = "All creations";
        public const string VisibilityFilterForDisplayOnlyDisplayName = "For display only";
        public const string VisibilityFilterDownloadableDisplayName = "Downloadable";

        public const string SortTypeHeader = "SORT BY";
        public const string SortTypeLikesDisplayName = "Total likes";
        public const string SortTypeViewsDisplayName = "Views";
        public const string SortTypeDownloadsDisplayName = "Downloads";
        public const string SortTypeRecentlyLikedDisplayName = "Recently liked";
        public const string SortTypePublishDateDisplayName = "Publish date";

        public const string SortOrderHeader = "ORDER";
        public const string SortOrderAscendingDisplayName = "Ascending";
        public const string SortOrderDescendingDisplayName = "Descending";

        public const string PublishedFilterHeader = "TIMEFRAME";
        public const string PublishedFilterAnyTimeDisplayName = "Any time";
        public const string PublishedFilterPast24HoursDisplayName = "Past 24 hours";
        public const string PublishedFilterPastWeekDisplayName = "Past week";
        public const string PublishedFilterPastMonthDisplayName = "Past month";

        /// <summary>
        /// N0 uses the current culture's group separator and no decimals, so 12345 becomes
        /// "&lt;b&gt;12,345 creations&lt;/b&gt;" under en-US.
        /// </summary>
        public const string TextTemplateResultCountHasResults = "<b>{0:N0} creations</b>";
        public const string TextTemplateResultCountNoResultsNoSearch = "0 results";
        public const string TextTemplateResultCountNoResultsWithSearch = "0 search results for \"<b>{0}</b>\"";
        public const string TextTemplateResultCountInProgress = "Fetching creations...";

        public const string TextResultDescriptionNoResultsSuffix =
            "Try adjusting your search or filters to find what you're looking for.";
        public const string TextTemplateResultDescriptionNoResultsNoSearch =
            "No results for given filters. Try adjusting your search or filters to find what you're looking for.";
        public const string TextTemplateResultDescriptionNoResultsWithSearch =
            "No results for \"<b>{0}</b>\". Try adjusting your search or filters to find what you're looking for.";

        /// <summary>
        /// Sets the order of items in the visibility menu; each value is turned into text by
        /// VisibilityFilterValueToDisplayName.
        /// </summary>
        public static readonly GalleryVisibilityFilter[] VisibilityFilterOrder =
        {
            GalleryVisibilityFilter.PublicModel,
            GalleryVisibilityFilter.PublicModelNotForSale,
            GalleryVisibilityFilter.PublicModelForSale
        };

        /// <summary>
        /// Sets the order of the sort-type section of the sort menu, which sits above the
        /// sort-order section.
        /// </summary>
        public static readonly GalleryModelSortType[] SortTypeOrder =
        {
            GalleryModelSortType.Likes,
            GalleryModelSortType.Views,
            GalleryModelSortType.Downloads,
            GalleryModelSortType.RecentlyLiked,
            GalleryModelSortType.PublishDate
        };

        public static readonly SortOrder[] SortOrderOrder =
        {
            SortOrder.Ascending,
            SortOrder.Descending
        };

        public static readonly GalleryPublishDateFilter[] PublishedFilterOrder =
        {
            GalleryPublishDateFilter.AnyTime,
            GalleryPublishDateFilter.Last24Hours,
            GalleryPublishDateFilter.Last7Days,
            GalleryPublishDateFilter.Last30Days
        };

        /// <summary>
        /// Cast to float and passed as the last argument of the wrapping list view in the
        /// constructor.
        /// </summary>
        public const int GalleryListTrailingSize = 80;

        private const string k_ClassNameCategoryRadioButton = "gallery-category-button";
        private const string k_VisibilityFilterDropdownName = "VisibilityDropdown";
        private const string k_PublishedFilterDropdownName = "DateDropdown";
        private const string k_GalleryScrollViewName = "GalleryScrollView";
        private const string k_ModelCountLabelName = "ModelCountLabel";
        private const string k_ResultDescriptionLabelName = "ResultDescriptionLabel";
        private const string k_ClearSearchButtonName = "ClearSearchButton";
        private const string k_ResetFiltersButtonName = "ResetFiltersButton";
        private const string k_SearchFieldName = "SearchField";
        private const string k_NoResultsDisplayName = "NoResultsDisplay";

        /// <summary>
        /// Captured from the authored button text before any handler changes it, and restored
        /// whenever the selection matches a radio button.
        /// </summary>
        public readonly string DropdownButtonInitialText;

        public VisualElement RootElement { get; }
        
        [VisualElementReference]
        public GroupBox CategoryGroupBox { get; private set; }
        [VisualElementReference]
        public DropdownMenuButton ActivityDropdownButton { get; private set; }

        public DropdownMenuButton VisibilityFilterDropdown { get; }
        [VisualElementReference]
        public DropdownMenuButton SortDropdown { get; private set; }
        public DropdownMenuButton PublishedFilterDropdown { get; }

        public Label ModelCountLabel { get; }
        public Label ResultDescriptionLabel { get; }
        public Button ClearSearchButton { get; }
        public Button ResetFiltersButton { get; }
        public VisualElement NoResultsDisplay { get; }
        public TextField SearchField { get; }

        [VisualElementReference]
        public VisualElement LoadMoreResultsElement { get; private set; }
        [VisualElementReference]
        public Button LoadMoreResultsButton { get; private set; }
        [VisualElementReference]
        public LoadingSpinner ResultsLoadingSpinner { get; private set; }

        /// <summary>
        /// Keyed by category name and rebuilt wholesale by RebuildMainCategories; with duplicate
        /// names, both buttons stay in the box but only the last one is kept here.
        /// </summary>
        private readonly Dictionary<string, RadioButton> _categoryRadioButtons = new();
        public IReadOnlyDictionary<string, RadioButton> CategoryRadioButtons => _categoryRadioButtons;

        public IObservableValue<string> SelectedCategoryNameFilter { get; }
        public IObservableValue<GalleryVisibilityFilter> SelectedVisibilityFilter { get; }
        public IObservableValue<GalleryModelSortType> SelectedSortType { get; }
        public IObservableValue<SortOrder> SelectedSortOrder { get; }
        public IObservableValue<GalleryPublishDateFilter> SelectedPublishedFilter { get; }
        public IObservableValue<string> SearchText { get; }

        public WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent> GalleryItems { get; }
        IVirtualListViewComponent<IGalleryItemViewComponent> IHomeScreenGalleryTabViewComponent.GalleryItems
            => GalleryItems;

        /// <summary>
        /// Null means the count is not yet known and shows the fetching text; 0 switches to the
        /// no-results panel.
        /// </summary>
        public int? TotalModelCount
        {
            get => _totalModelCount;
            set
            {
                // Equal values return early, so repeated identical counts do not redraw the text.
                if (_totalModelCount == value)
                {
                    return;
                }

                _totalModelCount = value;
                UpdateResultText();
                UpdateLoadingState();
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment refreshes the load-more area.
        /// </summary>
        public bool IsLoadingModels
        {
            get => _isLoadingModels;
            set
            {
                _isLoadingModels = value;
                UpdateLoadingState();
            }
        }

        public bool ShowVisibilityFilter
        {
            get => _showVisibilityFilter;
            set
            {
                _showVisibilityFilter = value;
                // Hides the dropdown through its display style; it stays in the tree and keeps its
                // menu callback.
                VisibilityFilterDropdown.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        public string[] GalleryActivities
        {
            get => _galleryActivities;
            set
            {
                // Null or empty detaches the activity dropdown from the tree; a non-empty array
                // attaches it.
                _galleryActivities = value;
                UpdateActivityDropdown();
            }
        }

        public string[] MainCategories
        {
            get => _mainGalleryCategoryFilters;
            set
            {
                // RebuildMainCategories enumerates this array, so it must not be null when
                // assigned.
                _mainGalleryCategoryFilters = value;
                RebuildMainCategories();
            }
        }

        public event Action ResetFiltersRequested;
        public event Action LoadMoreModelsRequested;

        private GalleryItemViewComponent.Factory _galleryItemFactory;
        private int? _totalModelCount;
        private bool _isLoadingModels;
        private bool _showVisibilityFilter;

        private string[] _galleryActivities;
        private string[] _mainGalleryCategoryFilters;

        /// <summary>
        /// The order matters: elements are found, then observables are created, then labels and
        /// callbacks are set; the value handlers are subscribed last, so no handler runs while
        /// fields are still unset.
        /// </summary>
        public HomeScreenGalleryTabViewComponent(VisualElement rootElement, GalleryItemViewComponent.Factory galleryItemFactory, IScrollSettings scrollSettings)
        {
            RootElement = rootElement;

            VisibilityFilterDropdown = rootElement.Q<DropdownMenuButton>("VisibilityDropdown");
            PublishedFilterDropdown = rootElement.Q<DropdownMenuButton>("DateDropdown");
            ModelCountLabel = rootElement.Q<Label>("ModelCountLabel");
            ResultDescriptionLabel = rootElement.Q<Label>("ResultDescriptionLabel");
            ClearSearchButton = rootElement.Q<Button>("ClearSearchButton");
            ResetFiltersButton = rootElement.Q<Button>("ResetFiltersButton");
            NoResultsDisplay = rootElement.Q<VisualElement>("NoResultsDisplay");
            SearchField = rootElement.Q<TextField>("SearchField");
            
            var scrollView = rootElement.Q<ScrollView>("GalleryScrollView");

            // SortDropdown, ActivityDropdownButton, CategoryGroupBox and the load-more elements
            // are not assigned anywhere else in this class and are first read after this call, so
            // it must come before them.
            this.GetVisualElementReferences(rootElement);
            
            // Category and search start as empty strings; the enum observables start at each
            // enum's default value.
            SelectedCategoryNameFilter = new ObservableValue<string>(String.Empty);
            SelectedVisibilityFilter = new ObservableValue<GalleryVisibilityFilter>();
            SelectedSortType = new ObservableValue<GalleryModelSortType>();
            SelectedSortOrder = new ObservableValue<SortOrder>();
            SelectedPublishedFilter = new ObservableValue<GalleryPublishDateFilter>();
            SearchText = new ObservableValue<string>(String.Empty);

            // The change handlers are not subscribed yet, so the initial labels are written
            // directly from the starting values.
            VisibilityFilterDropdown.Text = VisibilityFilterValueToDisplayName(SelectedVisibilityFilter.Value);
            SortDropdown.Text = SortTypeValueToDisplayName(SelectedSortType.Value);
            PublishedFilterDropdown.Text = PublishedFilterValueToDisplayName(SelectedPublishedFilter.Value);

            DropdownButtonInitialText = ActivityDropdownButton.Text;

            // Each callback builds a new menu from the current state when invoked, so the checked
            // items and the activity list reflect the values at that moment.
            ActivityDropdownButton.CreateMenuCallback = CreateActivityDropdownMenu;
            VisibilityFilterDropdown.CreateMenuCallback = CreateVisibilityFilterMenuCallback;
            SortDropdown.CreateMenuCallback = CreateSortMenuCallback;
            PublishedFilterDropdown.CreateMenuCallback = CreatePublishedFilterMenuCallback;

            // A delayed TextField commits its value only on Enter or when focus is lost, so
            // SearchText changes once per edit rather than on each keystroke.
            SearchField.isDelayed = true;

            // Setting SearchField.value to text it already holds raises no ChangeEvent in UI
            // Toolkit, which ends the round trip with HandleSearchTextValueChanged.
            SearchField.RegisterCallback<ChangeEvent<string>>(HandleSearchFieldValueChanged);

            ClearSearchButton.clicked += HandleClickClearSearchButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;
            LoadMoreResultsButton.clicked += HandleClickLoadMoreResultsButton;

            _galleryItemFactory = galleryItemFactory;

            // Items are laid out with HomeScreenView's item size and spacing, and new item views
            // come from CreateListViewItem.
            GalleryItems = new WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent>(
                scrollView,
                scrollView.contentContainer,
                HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector,
                CreateListViewItem,
                (float) GalleryListTrailingSize);

            GalleryItems.ScrollView.MouseWheelScrollSize = scrollSettings.ScrollSpeed;

            // Removes any authored children; if ActivityDropdownButton is authored inside the box,
            // it stays detached until UpdateActivityDropdown re-adds it.
            CategoryGroupBox.Clear();
            
            // SelectedSortOrder gets no handler because SortDropdown's text shows only the sort
            // type; the order appears only as the checked state in the menu.
            SelectedCategoryNameFilter.ValueChanged += HandleSelectedCategoryFilterValueChanged;
            SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;
            SearchText.ValueChanged += HandleSearchTextValueChanged;

            // Waits for the first layout pass, since label widths are only known after layout.
            rootElement.RegisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);

            // _totalModelCount is null here, so the text reads "Fetching creations..." and the
            // load-more element is shown.
            UpdateResultText();
            UpdateLoadingState();
        }


        private void HandleClickLoadMoreResultsButton()
        {
            LoadMoreModelsRequested?.Invoke();
        }

        private void HandleRootElementGeometryChanged(GeometryChangedEvent _)
        {
            // Unregisters before doing any work, so the width fix runs only once, on the first
            // geometry change.
            RootElement.UnregisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);

            FixRadioButtonSize().Forget();
        }

        /// <summary>
        /// Measures each category label at bold weight and pins that width, so the label no longer
        /// changes width when its weight changes. Only buttons that exist when this runs are
        /// pinned.
        /// </summary>
        private async UniTask FixRadioButtonSize()
        {
            
            foreach (var (categoryName, radioButton) in _categoryRadioButtons)
            {
                var label = radioButton.Q<Label>();

                label.style.unityFontStyleAndWeight = FontStyle.Bold;
            }
            
            // Yields to the next player loop step so that layout has run with the bold style
            // before the widths are read.
            await UniTask.Yield();

            foreach (var (categoryName, radioButton) in _categoryRadioButtons)
            {
                var label = radioButton.Q<Label>();
                
                label.style.width = label.layout.width;
                // StyleKeyword.Null removes the inline weight, so the stylesheet weight applies
                // again while the pinned width stays.
                label.style.unityFontStyleAndWeight = StyleKeyword.Null;
            }
        }

        /// <summary>
        /// The no-results panel and the scroll view swap only when the count is exactly 0; null
        /// counts as not 0 and keeps the list visible. The description label and the clear button
        /// are updated only in the zero-result branches. For example, a count of 0 with SearchText
        /// "chair" shows "0 search results for "&lt;b&gt;chair&lt;/b&gt;"" and reveals the clear
        /// button.
        /// </summary>
        private void UpdateResultText()
        {
            NoResultsDisplay.style.display = _totalModelCount == 0 ? DisplayStyle.Flex : DisplayStyle.None;
            GalleryItems.ScrollView.VisualElement.style.display = _totalModelCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;

            if (!_totalModelCount.HasValue)
            {
                ModelCountLabel.text = TextTemplateResultCountInProgress;
            }
            else if (_totalModelCount > 0)
            {
                ModelCountLabel.text = String.Format(TextTemplateResultCountHasResults, _totalModelCount.Value);
            }
            else if (!String.IsNullOrEmpty(SearchText.Value))
            {
                ModelCountLabel.text = String.Format(TextTemplateResultCountNoResultsWithSearch, SearchText.Value);
                ResultDescriptionLabel.text = String.Format(TextTemplateResultDescriptionNoResultsWithSearch, SearchText.Value);
                ClearSearchButton.style.display = DisplayStyle.Flex;
            }
            else
            {
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNoResultsNoSearch;
                ClearSearchButton.style.display = DisplayStyle.None;
            }
        }

        private void UpdateLoadingState()
        {
            // The element stays visible while loading, while the total is unknown, or while fewer
            // items are listed than the total. With 40 of 100 items it is shown; with 100 of 100
            // and no loading it is hidden. ItemCount is read only when this runs, that is, from
            // the two setters and the constructor.
            var hasMoreToLoad = _isLoadingModels || !_totalModelCount.HasValue || GalleryItems.ItemCount < _totalModelCount;
            // Show the load element when there's more to load
            LoadMoreResultsElement.style.display = hasMoreToLoad ? DisplayStyle.Flex : DisplayStyle.None;

            // Inside the same element, the spinner replaces the button while loading, so a second
            // load cannot be requested from the button meanwhile.
            LoadMoreResultsButton.style.display = _isLoadingModels ? DisplayStyle.None : DisplayStyle.Flex;
            ResultsLoadingSpinner.style.display = _isLoadingModels ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private GalleryItemViewComponent CreateListViewItem()
        {
            // Passes default for the factory's single parameter; the list view calls this whenever
            // it needs a new item view.
            return _galleryItemFactory.Create(default);
        }

        /// <summary>
        /// Sets each radio button's state to match the new value. A value that matches no button,
        /// such as an activity name, is instead shown on the activity dropdown. For example, with
        /// MainCategories {"All","Cars"} and the value "Racing", both radios are cleared, the
        /// button reads "Racing" and gets the active class.
        /// </summary>
        private void HandleSelectedCategoryFilterValueChanged(string _, string newValue)
        {
            var hasMatchingCategory = false;

            foreach (var (category, radio) in _categoryRadioButtons) {
                var isSelected = category == newValue;
                radio.value = isSelected;
                    
                if (isSelected) {
                    hasMatchingCategory = true;
                }
            }

            this.ActivityDropdownButton.Text = hasMatchingCategory
                ? this.DropdownButtonInitialText
                : newValue;
            this.ActivityDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !hasMatchingCategory);
        }

        private void HandleSelectedVisibilityFilterValueChanged(GalleryVisibilityFilter _,
            GalleryVisibilityFilter newValue)
        {
            VisibilityFilterDropdown.Text = VisibilityFilterValueToDisplayName(newValue);
        }

        private void HandleSelectedSortTypeValueChanged(GalleryModelSortType _, GalleryModelSortType newValue)
        {
            SortDropdown.Text = SortTypeValueToDisplayName(newValue);
        }

        private void HandleSelectedPublishedFilterValueChanged(GalleryPublishDateFilter _,
            GalleryPublishDateFilter newValue)
        {
            PublishedFilterDropdown.Text = PublishedFilterValueToDisplayName(newValue);
        }

        private void HandleSearchTextValueChanged(string _, string newValue)
        {
            // Converts null to an empty string before writing it to the field.
            SearchField.value = newValue ?? String.Empty;
        }

        private void HandleSearchFieldValueChanged(ChangeEvent<string> evt)
        {
            SearchText.Value = evt.newValue;
        }

        private void HandleClickClearSearchButton()
        {
            // Goes through SearchText, so the field is cleared by HandleSearchTextValueChanged;
            // the result text changes only when the count is next set.
            SearchText.Value = String.Empty;
        }

        private void HandleClickResetFiltersButton()
        {
            // The view does not reset its own observables; listeners of this event must set them.
            ResetFiltersRequested?.Invoke();
        }

        /// <summary>
        /// Each button starts checked when its name equals the current selection. It also gets a
        /// per-name class: "Top Picks" adds "gallery-category-button--top-picks". The click
        /// callback captures its own filter string. UpdateActivityDropdown runs at the end because
        /// Clear has removed the dropdown from the box and the dictionary has changed.
        /// </summary>
        private void RebuildMainCategories()
        {
            CategoryGroupBox.Clear();
            _categoryRadioButtons.Clear();

            foreach (var filter in MainCategories)
            {
                var radioButton = new RadioButton();
                radioButton.value = SelectedCategoryNameFilter.Value == filter;
                radioButton.text = filter;
                
                radioButton.AddToClassList(k_ClassNameCategoryRadioButton);
                radioButton.AddToClassList(k_ClassNameCategoryRadioButton + "--" + filter.ToLower().Replace(' ', '-'));

                radioButton.RegisterCallback<ClickEvent>(_ => SelectedCategoryNameFilter.Value = filter);
                
                CategoryGroupBox.Add(radioButton);
                
                _categoryRadioButtons[filter] = radioButton;
            }

            UpdateActivityDropdown();
        }

        private void UpdateActivityDropdown()
        {
            var hasActivities = GalleryActivities is { Length: > 0 };
            
            // Adding the dropdown places it after the radio buttons, and the parent check avoids
            // adding it twice.
            if (hasActivities && ActivityDropdownButton.parent != CategoryGroupBox)
            {
                CategoryGroupBox.Add(ActivityDropdownButton);
            }
            else if (!hasActivities && ActivityDropdownButton.parent != null)
            {
                // Removes the dropdown from whichever parent holds it, so it is hidden even when
                // it was authored outside the group box.
                ActivityDropdownButton.parent.Remove(ActivityDropdownButton);
            }
            
            // Uses the same rule as HandleSelectedCategoryFilterValueChanged, so the dropdown text
            // stays correct after the categories or activities are replaced.
            var noMatchingCategory = !_categoryRadioButtons.ContainsKey(SelectedCategoryNameFilter.Value);

            ActivityDropdownButton.Text = !noMatchingCategory
                ? DropdownButtonInitialText
                : SelectedCategoryNameFilter.Value;
            ActivityDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, noMatchingCategory);
        }

        private IDropdown CreateActivityDropdownMenu()
        {
            var dropdown = new GenericDropdownMenuWrapper(ActivityDropdownButton);

            // A null activity list yields an empty menu; each item is checked when it equals the
            // selection, and choosing it writes that activity as the category filter.
            foreach (var activity in GalleryActivities ?? Array.Empty<string>())
            {
                dropdown.AddItem(activity, SelectedCategoryNameFilter.Value == activity, () => SelectedCategoryNameFilter.Value = activity);
            }

            return dropdown;
        }

        private IDropdown CreateVisibilityFilterMenuCallback()
        {
            var dropdown = new GenericDropdownMenuWrapper(VisibilityFilterDropdown);

            // A disabled header item starts the menu, then AddMenuItems is given the observable,
            // the order array and the display-name mapper.
            dropdown.AddDisabledItem(VisibilityFilterHeader);

            dropdown.AddMenuItems(SelectedVisibilityFilter, VisibilityFilterOrder,
                VisibilityFilterValueToDisplayName);

            return dropdown;
        }

        private IDropdown CreateSortMenuCallback()
        {
            var dropdown = new GenericDropdownMenuWrapper(SortDropdown);

            // The sort type and sort order are two sections of one menu, separated by a divider,
            // each with its own disabled header.
            dropdown.AddDisabledItem(SortTypeHeader);
            
            dropdown.AddMenuItems(SelectedSortType, SortTypeOrder, SortTypeValueToDisplayName);
            
            dropdown.AddSeparator();
            
            dropdown.AddDisabledItem(SortOrderHeader);
            
            dropdown.AddMenuItems(SelectedSortOrder, SortOrderOrder, SortOrderValueToDisplayName);

            return dropdown;
        }

        private IDropdown CreatePublishedFilterMenuCallback()
        {
            // Built like the visibility menu, using the publish-date order and labels.
            var dropdown = new GenericDropdownMenuWrapper(PublishedFilterDropdown);

            dropdown.AddDisabledItem(PublishedFilterHeader);

            dropdown.AddMenuItems(SelectedPublishedFilter, PublishedFilterOrder,
                PublishedFilterValueToDisplayName);

            return dropdown;
        }

        public static string VisibilityFilterValueToDisplayName(GalleryVisibilityFilter value)
        {
            // Values outside the three listed ones map to an empty string, which leaves the
            // dropdown label blank.
            return value switch
            {
                GalleryVisibilityFilter.PublicModel => VisibilityFilterAllDesignsDisplayName,
                GalleryVisibilityFilter.PublicModelNotForSale => VisibilityFilterForDisplayOnlyDisplayName,
                GalleryVisibilityFilter.PublicModelForSale => VisibilityFilterDownloadableDisplayName,
                _ => String.Empty
            };
        }

        public static string SortTypeValueToDisplayName(GalleryModelSortType value)
        {
            // Values not in SortTypeOrder map to an empty string.
            return value switch
            {
                GalleryModelSortType.Likes => SortTypeLikesDisplayName,
                GalleryModelSortType.Views => SortTypeViewsDisplayName,
                GalleryModelSortType.Downloads => SortTypeDownloadsDisplayName,
                GalleryModelSortType.RecentlyLiked => SortTypeRecentlyLikedDisplayName,
                GalleryModelSortType.PublishDate => SortTypePublishDateDisplayName,
                _ => String.Empty
            };
        }

        public static string SortOrderValueToDisplayName(SortOrder value)
        {
            // Both SortOrder values listed in SortOrderOrder have labels; anything else maps to an
            // empty string.
            return value switch
            {
                SortOrder.Ascending => SortOrderAscendingDisplayName,
                SortOrder.Descending => SortOrderDescendingDisplayName,
                _ => String.Empty
            };
        }

        public static string PublishedFilterValueToDisplayName(GalleryPublishDateFilter value)
        {
            // The three past-time filters map to "Past 24 hours", "Past week" and "Past month";
            // unlisted values map to an empty string.
            return value switch
            {
                GalleryPublishDateFilter.AnyTime => PublishedFilterAnyTimeDisplayName,
                GalleryPublishDateFilter.Last24Hours => PublishedFilterPast24HoursDisplayName,
                GalleryPublishDateFilter.Last7Days => PublishedFilterPastWeekDisplayName,
                GalleryPublishDateFilter.Last30Days => PublishedFilterPastMonthDisplayName,
                _ => String.Empty
            };
        }

        /// <summary>
        /// A Zenject PlaceholderFactory: Create takes the root VisualElement, and the item factory
        /// and scroll settings are resolved from the container.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenGalleryTabViewComponent>
        {
        }
    }
}
