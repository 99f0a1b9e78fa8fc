/*
 * Keeps the My Studio publish-status filter in Preferences in sync with a popup list. Picking a
 * menu item writes the matching filter key. Start labels the popup from the stored key and makes
 * the listener open or close the popup on each click.
 */
using System.Collections.Generic;
using UnityEngine;

public class HomeScreen_MyStudio_Filters : MonoBehaviour {
    #region member variables
    public SBPopupListRoot m_PopUpRoot_DisplayFilter;
    public UIEventListener m_Listener_DisplayFilter;
    #endregion member variables


    void HandleSelectingDisplayModeItem( List<SBMenuItem> selectingItems ) {
        // Only a single selection is handled. An empty or multi-item selection changes nothing,
        // and so does any text outside the three cases.
        if( selectingItems.Count != 1 ) {
            return;
        }

        var item = selectingItems[ 0 ];
        switch( item.OriginalText ) {
        case "Unpublished":
            Preferences.Instance.HomeScreenConfig.Filter_MyStudio_PublishStatus = "unpublished";
            break;
        case "Published":
            Preferences.Instance.HomeScreenConfig.Filter_MyStudio_PublishStatus = "studio-gallery";
            break;
        case "All designs":
            Preferences.Instance.HomeScreenConfig.Filter_MyStudio_PublishStatus = string.Empty;
            break;
        }
    }

    private void InitComponent() {
        // Maps the stored key back to the menu text. An empty key means all designs, and any other
        // stored value leaves the label as it is.
        switch( Preferences.Instance.HomeScreenConfig.Filter_MyStudio_PublishStatus ) {
        case "unpublished":
            m_PopUpRoot_DisplayFilter.GetComponent<UILabel>().text = "Unpublished";
            break;
        case "studio-gallery":
            m_PopUpRoot_DisplayFilter.GetComponent<UILabel>().text = "Published";
            break;
        case "":
            m_PopUpRoot_DisplayFilter.GetComponent<UILabel>().text = "All designs";
            break;
        }
    }

    #region mono-behaviours
    void Start() {
        m_PopUpRoot_DisplayFilter.onSelectMenuItemWithHistory += HandleSelectingDisplayModeItem;
        m_Listener_DisplayFilter.onClick += ( obj ) => {
            if( m_PopUpRoot_DisplayFilter.isOpen ) {
                m_PopUpRoot_DisplayFilter.Hide();
            }
            else {
                m_PopUpRoot_DisplayFilter.Show();
            }
        };

        InitComponent();
    }
    #endregion mono-behaviours
}
