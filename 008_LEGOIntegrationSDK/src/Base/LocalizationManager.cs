/*
 * Tracks the supported locales, picks the current one and looks up translated strings for it.
 * Initialize must run before text lookups: it builds a Locale for each SetupData entry with a flag
 * sprite from Resources, chooses the current locale from the saved setting, an override or the
 * device locale, and then loads that locale's terms. GetText reads the current terms and falls
 * back to the fallback locale's terms, which load only on the first miss. ChangeLanguage swaps the
 * terms, stores the choice in the settings storage and raises OnLanguageChangedEvent.
 */
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base
{
	public class LocalizationManager
	{
		private List<Locale> _supportedLocales;
		private List<Locale> _allLocales;
		private Locale _deviceLocale;
		private Locale _currentLocale;
		private Locale _fallbackLocale;
		private Dictionary<Locale, LanguageItem> _languagesDict;
		private INativeAPI _nativeAPI;
		private Dictionary<string, string> _currentLocaleTerms;
		private Dictionary<string, string> _fallbackLocaleTerms;
		private ISettingsStorage _settingsStorage;

		/// <summary>
		/// File name under Application.persistentDataPath that SaveLocalizationConfig writes to.
		/// </summary>
		private readonly string FILE_NAME = "LocalizationConfig";
		/// <summary>
		/// Settings key holding the chosen locale, stored in lower case by ChangeLanguage and
		/// matched case-insensitively by IsSupportedLocale.
		/// </summary>
		private readonly string LOCALE_KEY = "SelectedLocale";
		/// <summary>
		/// Resources folder holding one subfolder of LanguageItem assets per locale, such as
		/// DefaultLocalizedTexts/en_us.
		/// </summary>
		private readonly string DEFAULT_PATH = "DefaultLocalizedTexts";

		public delegate void LanguageChanged(Locale locale);
		public event LanguageChanged OnLanguageChangedEvent;

		public virtual List<Locale> SupportedLocales
		{
			get
			{
				return _supportedLocales;
			}
		}

		public virtual List<Locale> AllLocales
		{
			get { return _allLocales; }
		}

		public virtual Locale CurrentLocale
		{
			get { return _currentLocale; }
		}

		public virtual Locale FallBackLocale
		{
			get { return _fallbackLocale; }
		}
		public LocalizationManager()
		{
			_supportedLocales = new List<Locale>();
			_allLocales = new List<Locale>();
			// Settings storage is captured at construction, while the native API is only set by
			// Initialize, and CreateLocale needs it.
			_settingsStorage = LEGORoot.settingsStorage;
		}

		public void Initialize() {
			_nativeAPI = LEGORoot.nativeAPI;
			_Initialize();
		}

		public void Initialize(INativeAPI nativeapi)
		{
			_nativeAPI = nativeapi;
			_Initialize();
		}

		private void _Initialize()
		{
			// The locales must be loaded first, because SetCurrentLocale resolves through
			// GetLocale and IsSupportedLocale, which search _supportedLocales.
			LoadLocalesAndFlags();
			SetCurrentLocale();
			// Current terms load eagerly; fallback terms wait until GetText first misses a key.
			_currentLocaleTerms = GetLocaleTerms(_currentLocale.FullLocale);
		}

		/// <summary>
		/// Serializes the config to JSON and overwrites any existing file at that path.
		/// </summary>
		public void SaveLocalizationConfig(LocalizationConfig config)
		{
			string localizationConfigPath = Application.persistentDataPath + "/" + FILE_NAME;
			File.WriteAllText(localizationConfigPath, JsonConvert.SerializeObject(config));
		}

		public LanguageItem[] GetLanguageItems(string locale)
		{
			// Hyphens become underscores, so "en-US" reads the folder "en_US". An empty array
			// comes back when the folder has no assets.
			locale = locale.Replace("-", "_");

			return Resources.LoadAll<LanguageItem>(DEFAULT_PATH + "/" + locale);
		}

		/// <summary>
		/// Merges the texts of every LanguageItem in the locale folder into one map. A key repeated
		/// across items makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public Dictionary<string, string> GetLocaleTerms(string locale)
		{
			locale = locale.Replace("-", "_");
			var localeTermsTemp = GetLanguageItems(locale);
			var terms = new Dictionary<string, string>();

			foreach (var item in localeTermsTemp)
			{
				foreach (var text in item.texts)
				{
					terms.Add(text.Key, text.Value);
				}
			}
			return terms;
		}

		private void LoadLocalesAndFlags()
		{
			Sprite fallbackFlag = null;

			// One Locale per configured string, with its flag taken from RegionFlags/<locale>, or
			// null if no sprite has that name.
			foreach (var localeStr in SetupData.SupportedLocales)
			{
				Sprite flag = Resources.Load<Sprite>("RegionFlags/" + localeStr);
				_supportedLocales.Add(CreateLocale(localeStr, flag));

				if (localeStr == SetupData.FallbackLocale)
				{
					fallbackFlag = flag;
				}
			}

			// The fallback gets its own Locale instance even when it is also in the supported
			// list; only the flag sprite is shared.
			_fallbackLocale = CreateLocale(SetupData.FallbackLocale, fallbackFlag);
		}

		private void SetCurrentLocale()
		{
			// Precedence is the saved locale if it is still supported, then
			// SetupData.OverrideLocale, then the device locale. The last two go through GetLocale,
			// so they can resolve to a region match or the fallback. A missing key returns "",
			// which never matches.
			string savedLocale = _settingsStorage.GetString(LOCALE_KEY);
			if (IsSupportedLocale(savedLocale))
			{
				_currentLocale = GetLocale(savedLocale);
			}
			else
			{
				if (SetupData.SupportedLocales != null && SetupData.SupportedLocales.Count > 0)
				{
					if (!string.IsNullOrEmpty(SetupData.OverrideLocale))
					{ 
						_currentLocale = GetLocale(SetupData.OverrideLocale);
					}
					else
					{
						_currentLocale = GetLocale(_nativeAPI.GetDeviceLocale());
					}
				}
				else
				{
					// With no supported locales, only an error is logged and _currentLocale stays
					// unset.
					UnityEngine.Debug.LogError("No supported locales have been found. Please run the setup first.");
				}
			}
		}

		public string GetDeviceCurrentLocale()
		{
			return _nativeAPI.GetDeviceLocale();
		}

		private void LoadFallbackLocaleTerms()
		{
			var defaultLocalizedTermsTemp = GetLanguageItems(_fallbackLocale.FullLocale);

			_fallbackLocaleTerms = new Dictionary<string, string>();

			foreach (var item in defaultLocalizedTermsTemp)
			{
				foreach (var text in item.texts)
				{
					_fallbackLocaleTerms.Add(text.Key, text.Value);
				}
			}
		}

		/// <summary>
		/// Resolves in three stages: an exact case-insensitive match, then the first supported
		/// locale in the same region, then the fallback. For example, "de-AT" becomes "de_AT"; if
		/// no "de_at" exists, region "AT" is compared with each Locale.Region as-is, so only an
		/// upper-case Region matches.
		/// </summary>
		private Locale GetLocale(string locale)
		{
			locale = locale.Replace('-', '_');
			foreach (var supportedLocal in _supportedLocales)
			{
				if (supportedLocal.FullLocale.ToUpper() == locale.ToUpper())
				{
					return supportedLocal;
				}
			}

			// Takes the text after the first underscore. With no underscore, IndexOf gives -1 and
			// the whole string is used, so "en" becomes region "EN".
			string region = locale.Substring(locale.IndexOf("_") + 1).ToUpper();
			List<Locale> localsWithSameRegion = new List<Locale>();

			foreach (var supportedLocal in _supportedLocales)
			{
				if (supportedLocal.Region == region)
				{
					localsWithSameRegion.Add(supportedLocal);
				}
			}

			if (localsWithSameRegion.Count > 0)
			{
				LEGODebugLogger.LegoDebug(LogCategory.Warning, "Locale '" + locale + "' not found. Using " + localsWithSameRegion[0].FullLocale + " instead.");
				return localsWithSameRegion[0];
			}

			LEGODebugLogger.LegoDebug(LogCategory.Warning, "Locale '" + locale + "' not found and no other languages for this region has been found. Using fallback locale " + _fallbackLocale.FullLocale + " instead.");
			return _fallbackLocale;
		}

		private Locale CreateLocale(string localeString, Sprite flag)
		{
			return new Locale(localeString, _nativeAPI.GetDisplayStringForLocale(localeString), flag);
		}

		/// <summary>
		/// On a miss, TryGetValue sets text to null, so a key absent from the fallback yields null,
		/// not "".
		/// </summary>
		private string GetFallbackText(string textKey)
		{
			if (_fallbackLocaleTerms == null)
			{
				LoadFallbackLocaleTerms();
			}

			string text = "";
			_fallbackLocaleTerms.TryGetValue(textKey, out text);

			return text;
		}

		public void ChangeLanguage(Locale locale)
		{
			// Re-selecting the current locale does nothing: no reload, no save, no event.
			if (_currentLocale != locale)
			{
				_currentLocale = locale;
				_currentLocaleTerms = GetLocaleTerms(_currentLocale.FullLocale);
				_settingsStorage.SetString(LOCALE_KEY, _currentLocale.FullLocale.ToLowerInvariant());
				if (OnLanguageChangedEvent != null)
				{
					// Raised only after the new terms are loaded, so handlers calling GetText
					// already see the new language.
					OnLanguageChangedEvent(_currentLocale);
				}
			}
		}

		/// <summary>
		/// Unknown strings do not fail; GetLocale maps them to a same-region locale or the
		/// fallback.
		/// </summary>
		public void ChangeLanguage(string locale)
		{
			Locale localLocale = GetLocale(locale);
			ChangeLanguage(localLocale);
		}

		public string GetText(string textKey)
		{
			
			string value = "";
			_currentLocaleTerms.TryGetValue(textKey, out value);
			// A null or empty current value falls through to the fallback, so a key blank in both
			// yields null.
			if (string.IsNullOrEmpty(value))
			{
				value = GetFallbackText(textKey);
			}

			return value;
		}

		/// <summary>
		/// Loads LanguageItem assets from AssetPath/&lt;current FullLocale&gt; on each call without
		/// caching, and switches to the fallback folder when the current one is empty. No hyphen
		/// conversion is applied here.
		/// </summary>
		public string GetTextLocal(string AssetPath, string textKey)
		{
			
			string value = "";
			LEGODebugLogger.LegoDebug(LogCategory.Info, "Fetching: " + AssetPath + _currentLocale.FullLocale);
			LanguageItem[] currentItems = Resources.LoadAll<LanguageItem>(AssetPath + "/" + _currentLocale.FullLocale);
			if (currentItems == null || currentItems.Length == 0)
			{
				LEGODebugLogger.LegoDebug(LogCategory.Error, "Current locale not defined. Switching to fallback locale (" + _fallbackLocale.FullLocale + ")");
				currentItems = Resources.LoadAll<LanguageItem>(AssetPath + "/" + _fallbackLocale.FullLocale);
				if (currentItems == null)
				{
					LEGODebugLogger.LegoDebug(LogCategory.Error, "Fallback locale not defined. There is something really bad here! Define your localization stuff!");
					return "";
				}
			}
			// Returns the first non-empty value in asset order. A value found in one item is
			// returned when the loop reaches the next item, or at the end if it was the last.
			foreach (LanguageItem item in currentItems)
			{
				if (string.IsNullOrEmpty(value))
				{
					item.texts.TryGetValue(textKey, out value);
				}
				else
				{
					return value;
				}
			}
			if (string.IsNullOrEmpty(value))
			{
				LEGODebugLogger.LegoDebug(LogCategory.Error, "textKey not found in defined locale : " + textKey + " at path: " + AssetPath);
			}

			return value;
		}

		/// <summary>
		/// Compares whole locale strings case-insensitively, so "EN_US" matches "en_us"; a
		/// region-only likeness does not count.
		/// </summary>
		private bool IsSupportedLocale(string locale)
		{
			if (_supportedLocales != null)
			{
				foreach (Locale localeItem in _supportedLocales)
				{
					if (locale.ToLowerInvariant() == localeItem.FullLocale.ToLowerInvariant())
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
