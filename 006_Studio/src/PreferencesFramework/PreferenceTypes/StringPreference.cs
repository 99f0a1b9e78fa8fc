/*
 * A string-valued preference that the editor's Create menu can make as an asset.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/StringPreference")]
    public class StringPreference : PreferenceBase<string>
    {
    }
}
