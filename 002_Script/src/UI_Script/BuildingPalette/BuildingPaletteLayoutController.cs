/*
 * Shows either the horizontal or the vertical building palette, depending on the layout
 * preference, and switches between them whenever that preference changes.
 */
using UnityEngine;
using Zenject;

namespace UI_Script.BuildingPalette
{
    public class BuildingPaletteLayoutController : MonoBehaviour
    {
        private Preferences _preferences;

        [SerializeField] 
        private GameObject _paletteHorizontal;
        
        [SerializeField] 
        private GameObject _paletteVertical;

        [Inject]
        public void Init(Preferences preferences)
        {
            _preferences = preferences;
            _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged += HandleBuildingPaletteStyleChanged;
            // Runs once right away so the palette matches the current preference before any change
            // event arrives.
            HandleBuildingPaletteStyleChanged();
        }

        private void OnDestroy()
        {
            // _preferences is null if injection never ran, and then there is no subscription to
            // remove.
            if (_preferences != null)
            {
                _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged -=
                    HandleBuildingPaletteStyleChanged;
            }
        }

        private void HandleBuildingPaletteStyleChanged()
        {
            // Search keywords of the open insert and replace panels are cleared on every switch,
            // so a filter does not carry over to the other layout.
            if (BuildingPalettePanel_Insert.Current != null)
            {
                BuildingPalettePanel_Insert.Current.SearchKeyword = "";
            }

            if (BuildingPalettePanel_Replace.Current != null)
            {
                BuildingPalettePanel_Replace.Current.SearchKeyword = "";
            }

            if (_preferences.LayoutInfo.IsUseVerticalBuildingPalette)
            {
                // The outgoing palette is deactivated before the other one is activated.
                _paletteHorizontal.SetActive(false);
                _paletteVertical.SetActive(true);
            }
            else
            {
                _paletteVertical.SetActive(false);
                _paletteHorizontal.SetActive(true);
            }
        }
    }
}
