/*
 * Holds the LXFML version chosen for model export as a typed preference over
 * ModelExportPreferencesData.
 */
using Script.UI_Script.Exporter;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
	public interface IModelExportPreferences : IPreferences<ModelExportPreferencesData>
	{
		IPreference<LXFMLVersion> LXFMLExportVersion { get; }
	}
}
