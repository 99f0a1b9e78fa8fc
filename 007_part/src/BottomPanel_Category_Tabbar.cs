/*
 * Keeps the three category tabs and the stored BuildingPaletteMode in step in both directions:
 * tabs 0, 1 and 2 stand for Shape, BL and Color. Clicking a tab writes the mode, and a mode change
 * or a change of current palette reruns UpdateTabbar to pick the tab again. The Color tab is
 * hidden when the current palette has no colored bricks. The Shape and BL tab menus each offer a
 * reset of their custom order. The preference and library subscriptions are removed in OnDestroy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BottomPanel_Category_Tabbar : MonoBehaviour
{
	public SBTabControl tabControl;

	private void UpdateTabbar()
	{
		// Visibility is refreshed on every call, so switching palettes can show or hide tab 2
		// again.
		if ( ! BucketLibrary.Instance.CurrentPalette.IsHavingColoredBricks )
		{
			tabControl.m_tabButtonList[2].gameObject.SetActive( false );
		}
		else
		{
			tabControl.m_tabButtonList[2].gameObject.SetActive( true );
		}

		// A mode outside these three cases leaves the selected tab unchanged.
		switch ( Preferences.Instance.BLStudioConfig.BuildingPaletteMode )
		{
			case BuildingPaletteMode.Shape:
			{
				tabControl.SetActiveTab( 0, false );
			}
				break;
			case BuildingPaletteMode.BL:
			{
				tabControl.SetActiveTab( 1, false );
			}
				break;
			case BuildingPaletteMode.Color:
			{
				tabControl.SetActiveTab( 2, false );
			}
				break;
		}
	}

	void initEventHandler()
	{
		// The tab index maps to the mode in the same order that UpdateTabbar uses, so the two
		// directions agree.
		tabControl.onActived += delegate ( int index ) 
		{
			switch ( index )
			{
				case 0:
                {
                    // The mode is written only when it differs, so reselecting the current tab
                    // does not assign the same value again.
                    if (Preferences.Instance.BLStudioConfig.BuildingPaletteMode != BuildingPaletteMode.Shape)
                    {
                        Preferences.Instance.BLStudioConfig.BuildingPaletteMode = BuildingPaletteMode.Shape;
                    }
                }
					break;
				case 1:
                {
                    if (Preferences.Instance.BLStudioConfig.BuildingPaletteMode != BuildingPaletteMode.BL)
                    {
                        Preferences.Instance.BLStudioConfig.BuildingPaletteMode = BuildingPaletteMode.BL;
                    }
                }
					break;
				case 2:
                {
                    if (Preferences.Instance.BLStudioConfig.BuildingPaletteMode != BuildingPaletteMode.Color)
                    {
                        Preferences.Instance.BLStudioConfig.BuildingPaletteMode = BuildingPaletteMode.Color;
                    }
                }
					break;
			}
		};

		// Both events are removed in OnDestroy; the anonymous tab and menu handlers are not
		// removed.
		Preferences.Instance.BLStudioConfig.onChangedCategoryMode += UpdateTabbar;
		BucketLibrary.Instance.onCurrentPaletteChanged += UpdateTabbar;

        var shapeMenu = tabControl.m_tabButtonList[0].GetComponent<SBPopupListRoot>();
        shapeMenu.onSelectMenuItemWithHistory += delegate (List<SBMenuItem> itemHistory)
        {
            // An empty history is ignored, and otherwise the last item is the one chosen.
            if (itemHistory.Count == 0)
            {
                return;
            }

            SBMenuItem item = itemHistory[itemHistory.Count - 1];
            // The exact original label is compared, so any other item in this menu does nothing
            // here.
            if (item.OriginalText.Equals("Reset to default"))
            {
                // The Shape order is reset in preferences first, and the category view is then
                // reloaded to use the default sorting.
                Preferences.Instance.BucketLibrary_CustomOrderConfig.ResetToDefaultCustomOrder(BuildingPaletteMode.Shape);
                BucketLibrary.Instance.ReloadCategoryForDefaultSortingIndex();
            }
        };

        // Tab 1 holds the BL menu, so its reset uses the BL mode.
        var blMenu = tabControl.m_tabButtonList[1].GetComponent<SBPopupListRoot>();
        blMenu.onSelectMenuItemWithHistory += delegate (List<SBMenuItem> itemHistory)
        {
            if (itemHistory.Count == 0)
            {
                return;
            }

            SBMenuItem item = itemHistory[itemHistory.Count - 1];
            if (item.OriginalText.Equals("Reset to default"))
            {
                Preferences.Instance.BucketLibrary_CustomOrderConfig.ResetToDefaultCustomOrder(BuildingPaletteMode.BL);
                BucketLibrary.Instance.ReloadCategoryForDefaultSortingIndex();
            }
        };
    }

	void OnDestroy()
	{
		Preferences.Instance.BLStudioConfig.onChangedCategoryMode -= UpdateTabbar;
		BucketLibrary.Instance.onCurrentPaletteChanged -= UpdateTabbar;
	}

	/// <summary>
	/// The handlers are attached before the first UpdateTabbar call sets the starting visibility
	/// and tab from the saved mode.
	/// </summary>
	void Start ()
	{
		initEventHandler();
		UpdateTabbar();
	}

}
