/*
 * A preference asset holding a bool, created from the Studio/Preferences menu.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/BoolPreference")]
    public class BoolPreference : PreferenceBase<bool>
    {
    }
}
