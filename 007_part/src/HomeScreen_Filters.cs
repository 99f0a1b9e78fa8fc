/*
 * Drives the four home-screen filter pop-ups for category, sort type, publish period and
 * visibility. Picking an item maps its original text to the matching HomeScreenPref enum value and
 * stores it in Preferences.Instance.HomeScreenConfig, where GalleryItemManager reads it on its
 * next page poll. On start the labels are set from the stored preferences. HandleAlineFilters lays
 * the pop-ups out right to left, and it runs again whenever onChangedFilter is raised.
 */
using UnityEngine;

using System.Collections.Generic;

public class HomeScreen_Filters : MonoBehaviour
{
    /// <summary>
    /// Each pop-up object also carries the UILabel showing the current choice and the BoxCollider
    /// that HandleAlineFilters resizes.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Category;
    public SBPopupListRoot m_PopUpRoot_Sort;
    public SBPopupListRoot m_PopUpRoot_Period;
    public SBPopupListRoot m_PopUpRoot_DisplayFilter;

    /// <summary>
    /// Click listeners that open or close the matching pop-up.
    /// </summary>
    public UIEventListener m_Listener_Category;
    public UIEventListener m_Listener_Sort;
    public UIEventListener m_Listener_Period;
    public UIEventListener m_Listener_DisplayFilter;

    /// <summary>
    /// Only single-item selections are used; anything else is ignored. Matching is on OriginalText,
    /// so these strings must equal the pop-up item text exactly, and unmatched text leaves the
    /// preference unchanged.
    /// </summary>
    void HandleSelectingCategoryItem(List<SBMenuItem> selectingItems)
    {
        if (selectingItems.Count != 1)
            return;

        var selectedItem = selectingItems[0];
        switch (selectedItem.OriginalText)
        {
            case "Staff picks":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.StuffPick;
                break;
            case "Popular":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Popular;
                break;
            case "Vehicle":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Vehicle;
                break;
            case "Military":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Military;
                break;
            case "Space":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Space;
                break;
            case "Mecha":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Mecha;
                break;
            case "Building":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Building;
                break;
            case "Animal":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Animal;
                break;
            case "Character":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Character;
                break;
            case "Seasonal":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Seasonal;
                break;
            case "Life":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Life;
                break;
            case "Misc":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.Misc;
                break;

            case "AFOL Designer Program":
                Preferences.Instance.HomeScreenConfig.Filter_CategoryType = (int)HomeScreenPref.CategoryType.AFOL;
                break;
        }
    }

    /// <summary>
    /// Same pattern for sort type: exactly one selected item, matched by its original text.
    /// </summary>
    void HandleSelectingSortTypeItem(List<SBMenuItem> selectingItems)
    {
        if (selectingItems.Count != 1)
            return;

        var selectedItem = selectingItems[0];
        switch (selectedItem.OriginalText)
        {
            case "Total likes":
                Preferences.Instance.HomeScreenConfig.Filter_SortType = (int)HomeScreenPref.SortType.TotalLikes;
                break;
            case "Views":
                Preferences.Instance.HomeScreenConfig.Filter_SortType = (int)HomeScreenPref.SortType.Views;
                break;
            case "Downloads":
                Preferences.Instance.HomeScreenConfig.Filter_SortType = (int)HomeScreenPref.SortType.Downloads;
                break;
            case "Recently liked":
                Preferences.Instance.HomeScreenConfig.Filter_SortType = (int)HomeScreenPref.SortType.RecentlyLiked;
                break;
            case "Publish date":
                Preferences.Instance.HomeScreenConfig.Filter_SortType = (int)HomeScreenPref.SortType.PublishDate;
                break;
        }
    }

    /// <summary>
    /// Stores the period choice in Filter_Published, which GalleryItemManager sends as its
    /// published filter.
    /// </summary>
    void HandleSelectingPeriodItem(List<SBMenuItem> selectingItems)
    {
        if (selectingItems.Count != 1)
            return;

        var selectedItem = selectingItems[0];
        switch (selectedItem.OriginalText)
        {
            case "Any time":
                Preferences.Instance.HomeScreenConfig.Filter_Published = (int)HomeScreenPref.PublishedFilter.FilterByAnyTime;
                break;
            case "Past 24 hours":
                Preferences.Instance.HomeScreenConfig.Filter_Published = (int)HomeScreenPref.PublishedFilter.FilterByPast24Hours;
                break;
            case "Past week":
                Preferences.Instance.HomeScreenConfig.Filter_Published = (int)HomeScreenPref.PublishedFilter.FilterByPastWeek;
                break;
            case "Past month":
                Preferences.Instance.HomeScreenConfig.Filter_Published = (int)HomeScreenPref.PublishedFilter.FilterByPastMonth;
                break;
        }
    }

    /// <summary>
    /// Stores the visibility choice; "Downloadable" maps to PublicOnly.
    /// </summary>
    void HandleSelectingDisplayItem(List<SBMenuItem> selectingItems)
    {
        if (selectingItems.Count != 1)
            return;

        var selectedItem = selectingItems[0];
        switch (selectedItem.OriginalText)
        {
            case "All designs":
                Preferences.Instance.HomeScreenConfig.Filter_Visibility = (int)HomeScreenPref.VisibilityFilter.All;
                break;
            case "For display only":
                Preferences.Instance.HomeScreenConfig.Filter_Visibility = (int)HomeScreenPref.VisibilityFilter.DisplayOnly;
                break;
            case "Downloadable":
                Preferences.Instance.HomeScreenConfig.Filter_Visibility = (int)HomeScreenPref.VisibilityFilter.PublicOnly;
                break;
        }
    }

    /// <summary>
    /// Sets each label from the stored preferences, using the same strings the handlers match, so a
    /// later pick round-trips. A stored value with no case leaves the label as authored.
    /// </summary>
    void InitComponent()
    {
        switch ((HomeScreenPref.CategoryType)Preferences.Instance.HomeScreenConfig.Filter_CategoryType)
        {
            case HomeScreenPref.CategoryType.StuffPick:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Staff picks";
                break;
            case HomeScreenPref.CategoryType.Popular:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Popular";
                break;
            case HomeScreenPref.CategoryType.Vehicle:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Vehicle";
                break;
            case HomeScreenPref.CategoryType.Military:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Military";
                break;
            case HomeScreenPref.CategoryType.Space:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Space";
                break;
            case HomeScreenPref.CategoryType.Mecha:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Mecha";
                break;
            case HomeScreenPref.CategoryType.Building:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Building";
                break;
            case HomeScreenPref.CategoryType.Animal:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Animal";
                break;
            case HomeScreenPref.CategoryType.Character:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Character";
                break;
            case HomeScreenPref.CategoryType.Seasonal:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Seasonal";
                break;
            case HomeScreenPref.CategoryType.Life:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Life";
                break;
            case HomeScreenPref.CategoryType.Misc:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "Misc";
                break;

            // Uses the same label text the category handler matches for AFOL.
            case HomeScreenPref.CategoryType.AFOL:
                m_PopUpRoot_Category.GetComponent<UILabel>().text = "AFOL Designer Program";
                break;
        }

        switch ((HomeScreenPref.SortType)Preferences.Instance.HomeScreenConfig.Filter_SortType)
        {
            case HomeScreenPref.SortType.TotalLikes:
                m_PopUpRoot_Sort.GetComponent<UILabel>().text = "Total likes";
                break;
            case HomeScreenPref.SortType.Views:
                m_PopUpRoot_Sort.GetComponent<UILabel>().text = "Views";
                break;
            case HomeScreenPref.SortType.Downloads:
                m_PopUpRoot_Sort.GetComponent<UILabel>().text = "Downloads";
                break;
            case HomeScreenPref.SortType.RecentlyLiked:
                m_PopUpRoot_Sort.GetComponent<UILabel>().text = "Recently liked";
                break;
            case HomeScreenPref.SortType.PublishDate:
                m_PopUpRoot_Sort.GetComponent<UILabel>().text = "Publish date";
                break;
        }

        switch ((HomeScreenPref.PublishedFilter)Preferences.Instance.HomeScreenConfig.Filter_Published)
        {
            case HomeScreenPref.PublishedFilter.FilterByAnyTime:
                m_PopUpRoot_Period.GetComponent<UILabel>().text = "Any time";
                break;
            case HomeScreenPref.PublishedFilter.FilterByPast24Hours:
                m_PopUpRoot_Period.GetComponent<UILabel>().text = "Past 24 hours";
                break;
            case HomeScreenPref.PublishedFilter.FilterByPastWeek:
                m_PopUpRoot_Period.GetComponent<UILabel>().text = "Past week";
                break;
            case HomeScreenPref.PublishedFilter.FilterByPastMonth:
                m_PopUpRoot_Period.GetComponent<UILabel>().text = "Past month";
                break;
        }

        switch ((HomeScreenPref.VisibilityFilter)Preferences.Instance.HomeScreenConfig.Filter_Visibility)
        {
            case HomeScreenPref.VisibilityFilter.All:
                m_PopUpRoot_DisplayFilter.GetComponent<UILabel>().text = "All designs";
                break;
            case HomeScreenPref.VisibilityFilter.DisplayOnly:
                m_PopUpRoot_DisplayFilter.GetComponent<UILabel>().text = "For display only";
                break;
            case HomeScreenPref.VisibilityFilter.PublicOnly:
                m_PopUpRoot_DisplayFilter.GetComponent<UILabel>().text = "Downloadable";
                break;
        }
    }

    /// <summary>
    /// Lays the pop-ups out right to left from x = -20. Each label's printed width is measured, and
    /// the next pop-up goes at the previous x minus that width minus 40. Example: a display label
    /// 60 wide puts the period pop-up at -20 - 60 - 40 = -120. The display pop-up itself is not
    /// moved; only its collider is resized.
    /// </summary>
    void HandleAlineFilters()
    {
        int nRightLine = -20;

        var popUpDisplay = m_PopUpRoot_DisplayFilter.GetComponent<UILabel>();
        // UpdateNGUIText loads this label's text settings into NGUIText, which
        // CalculatePrintedSize measures with, so it must run before each measurement.
        popUpDisplay.ProcessText();
        popUpDisplay.UpdateNGUIText();
        
        var sizeAfterParsing = NGUIText.CalculatePrintedSize(popUpDisplay.text);

        // The collider is shifted 10 units right and made 20 units wider than the text, with a
        // fixed height of 12, so the click area covers the text plus a margin.
        popUpDisplay.GetComponent<BoxCollider>().center = popUpDisplay.localCenter + new Vector3(10, 0, 0);
        popUpDisplay.GetComponent<BoxCollider>().size = new Vector3(sizeAfterParsing.x + 20, 12, 0);

        // Rounding keeps the positions on whole units.
        nRightLine = Mathf.RoundToInt(nRightLine - sizeAfterParsing.x - 40);

        m_PopUpRoot_Period.transform.localPosition = new Vector3(nRightLine, m_PopUpRoot_Period.transform.localPosition.y, m_PopUpRoot_Period.transform.localPosition.z);

        var popUpPeriod = m_PopUpRoot_Period.GetComponent<UILabel>();
        // Refreshed before measuring, because NGUIText still holds the previous label's settings.
        popUpPeriod.UpdateNGUIText();
        sizeAfterParsing = NGUIText.CalculatePrintedSize(popUpPeriod.text);
        popUpPeriod.GetComponent<BoxCollider>().center = popUpPeriod.localCenter + new Vector3(10, 0, 0);
        popUpPeriod.GetComponent<BoxCollider>().size = new Vector3(sizeAfterParsing.x + 20, 12, 0);


        // Continuing the example: a period label 80 wide puts the sort pop-up at -120 - 80 - 40 =
        // -240.
        nRightLine = Mathf.RoundToInt(nRightLine - sizeAfterParsing.x - 40);

        m_PopUpRoot_Sort.transform.localPosition = new Vector3(nRightLine, m_PopUpRoot_Sort.transform.localPosition.y, m_PopUpRoot_Sort.transform.localPosition.z);
        var popUpSort = m_PopUpRoot_Sort.GetComponent<UILabel>();
        popUpSort.UpdateNGUIText();
        sizeAfterParsing = NGUIText.CalculatePrintedSize(popUpSort.text);
        popUpSort.GetComponent<BoxCollider>().center = popUpSort.localCenter + new Vector3(10, 0, 0);
        popUpSort.GetComponent<BoxCollider>().size = new Vector3(sizeAfterParsing.x + 20, 12, 0);


        // Continuing the example: a sort label 70 wide puts the category pop-up at -240 - 70 - 40
        // = -350.
        nRightLine = Mathf.RoundToInt(nRightLine - sizeAfterParsing.x - 40);


        m_PopUpRoot_Category.transform.localPosition = new Vector3(nRightLine, m_PopUpRoot_Category.transform.localPosition.y, m_PopUpRoot_Category.transform.localPosition.z);
        var popUpCategory = m_PopUpRoot_Category.GetComponent<UILabel>();
        popUpCategory.UpdateNGUIText();
        sizeAfterParsing = NGUIText.CalculatePrintedSize(popUpCategory.text);
        popUpCategory.GetComponent<BoxCollider>().center = popUpCategory.localCenter + new Vector3(10, 0, 0);
        popUpCategory.GetComponent<BoxCollider>().size = new Vector3(sizeAfterParsing.x + 20, 12, 0);


    }

    /// <summary>
    /// Subscribes the selection handlers and click toggles and registers the layout for filter
    /// changes. Labels are then set before the first layout, so the measurements use the stored
    /// choices.
    /// </summary>
    void Start()
    {
        m_PopUpRoot_Category.onSelectMenuItemWithHistory += new SBPopupListRoot.SBMenuItemListDelegate(HandleSelectingCategoryItem);
        m_PopUpRoot_Sort.onSelectMenuItemWithHistory += new SBPopupListRoot.SBMenuItemListDelegate(HandleSelectingSortTypeItem);
        m_PopUpRoot_Period.onSelectMenuItemWithHistory += new SBPopupListRoot.SBMenuItemListDelegate(HandleSelectingPeriodItem);
        m_PopUpRoot_DisplayFilter.onSelectMenuItemWithHistory += new SBPopupListRoot.SBMenuItemListDelegate(HandleSelectingDisplayItem);

        // Each click toggles its pop-up: hide when open, show otherwise.
        m_Listener_Category.onClick += delegate (GameObject obj) {
            if (m_PopUpRoot_Category.isOpen == true)
            {
                m_PopUpRoot_Category.Hide();
            }
            else
            {
                m_PopUpRoot_Category.Show();
            }
        };

        m_Listener_Sort.onClick += delegate (GameObject obj) {
            if (m_PopUpRoot_Sort.isOpen == true)
            {
                m_PopUpRoot_Sort.Hide();
            }
            else
            {
                m_PopUpRoot_Sort.Show();
            }
        };

        m_Listener_Period.onClick += delegate (GameObject obj) {
            if (m_PopUpRoot_Period.isOpen == true)
            {
                m_PopUpRoot_Period.Hide();
            }
            else
            {
                m_PopUpRoot_Period.Show();
            }
        };

        m_Listener_DisplayFilter.onClick += delegate (GameObject obj) {
            if (m_PopUpRoot_DisplayFilter.isOpen == true)
            {
                m_PopUpRoot_DisplayFilter.Hide();
            }
            else
            {
                m_PopUpRoot_DisplayFilter.Show();
            }
        };

        // Removed again in OnDestroy, so the preferences object does not call into a destroyed
        // component.
        Preferences.Instance.HomeScreenConfig.onChangedFilter += new HomeScreenPref.VoidDelegate(HandleAlineFilters);


        InitComponent();

        HandleAlineFilters();
    }

    void OnDestroy()
    {
        // A new delegate for the same method on this instance removes the earlier subscription,
        // because delegate equality compares target and method.
        Preferences.Instance.HomeScreenConfig.onChangedFilter -= new HomeScreenPref.VoidDelegate(HandleAlineFilters);
    }
}
