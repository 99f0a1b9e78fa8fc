/*
 * Keeps the origin indicator object's visibility in sync with the ShowOriginIndicator preference.
 * The constructor applies the current value, Initialize subscribes to changes and Dispose
 * unsubscribes. Changes are followed only between those two calls.
 */
using System;
using Script.Preference;
using Zenject;
using UnityEngine;

namespace Script.Services
{
	public class OriginIndicatorService : IInitializable, IDisposable
	{
		readonly GameObject _originIndicator;
		readonly IAppearancePreferences _preferences;

		public OriginIndicatorService(GameObject originIndicator, IAppearancePreferences preferences)
		{
			_originIndicator = originIndicator;
			_preferences = preferences;

			originIndicator.SetActive(_preferences.ShowOriginIndicator.Value);
		}

		void AppearancePreferences_ShowOriginIndicatorChanged(bool previousValue, bool newValue)
		{
			_originIndicator.SetActive(newValue);
		}

		public void Initialize()
		{
			_preferences.ShowOriginIndicator.ValueChanged += AppearancePreferences_ShowOriginIndicatorChanged;
		}

		public void Dispose()
		{
			_preferences.ShowOriginIndicator.ValueChanged -= AppearancePreferences_ShowOriginIndicatorChanged;
		}
	}
}
