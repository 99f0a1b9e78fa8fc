/*
 * Persists typed key-value settings for strings, ints, floats and bools as one JSON file under
 * Application.persistentDataPath. Initialize must run before any other call: it loads the file, or
 * creates and saves an empty container when the file is absent. Every setter and deleter that
 * changes something rewrites the whole file at once, and getters return the caller's default when
 * a key is missing. Each type has its own dictionary, so one key can hold separate values per
 * type.
 */
using LEGO.IntegrationSDK.Utils.JSON;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using LEGO.IntegrationSDK.Base.Setup;

namespace LEGO.IntegrationSDK.Base
{
	public class SettingsStorage : ISettingsStorage
	{
		private string _filePath;
		private SettingsContainer _settingsContainer;

		private readonly string FILE_NAME = "SettingsStorage.json";

		public void Initialize()
		{
			_filePath = Application.persistentDataPath + "/" + FILE_NAME;

			// With no file yet, an empty container is written at once, so the file exists after
			// the first Initialize.
			if (!File.Exists(_filePath))
			{
				_settingsContainer = new SettingsContainer();
				Save();
			}
			else
			{
				string json = File.ReadAllText(_filePath);
				try
				{
					// Unreadable JSON, or JSON that deserializes to null, leaves an empty
					// container in memory. The old file is overwritten on the next write.
					_settingsContainer = JsonConvert.DeserializeObject<SettingsContainer>(File.ReadAllText(_filePath)) ?? new SettingsContainer();
				}
				catch
				{
					_settingsContainer = new SettingsContainer();
				}

			}
		}

		/// <summary>
		/// Empties all four maps and writes the empty container, so the file remains.
		/// </summary>
		public void DeleteAll()
		{
			_settingsContainer.storedFloats.Clear();
			_settingsContainer.storedInts.Clear();
			_settingsContainer.storedStrings.Clear();
			_settingsContainer.storedBools.Clear();

			Save();
		}

		public float GetFloat(string key, float defaultValue = 0)
		{
			if (HasFloat(key))
			{
				return _settingsContainer.storedFloats[key];
			}

			return defaultValue;
		}

		/// <summary>
		/// Inserts or overwrites, then saves. Each call costs one full file write, as do the other
		/// setters.
		/// </summary>
		public void SetFloat(string key, float value)
		{
			if (HasFloat(key))
			{
				_settingsContainer.storedFloats[key] = value;
			}
			else
			{
				_settingsContainer.storedFloats.Add(key, value);
			}

			Save();
		}

		/// <summary>
		/// A missing key is a no-op and skips the file write; the other deleters behave the same.
		/// </summary>
		public void DeleteFloat(string key)
		{
			if (HasFloat(key))
			{
				_settingsContainer.storedFloats.Remove(key);
				Save();
			}
		}


		public bool HasFloat(string key)
		{
			return _settingsContainer.storedFloats.ContainsKey(key);
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			if (HasInt(key))
			{
				return _settingsContainer.storedInts[key];
			}
			return defaultValue;
		}

		public void SetInt(string key, int value)
		{
			if (HasInt(key))
			{
				_settingsContainer.storedInts[key] = value;
			}
			else
			{
				_settingsContainer.storedInts.Add(key, value);
			}

			Save();
		}

		public void DeleteInt(string key)
		{
			if (HasInt(key))
			{
				_settingsContainer.storedInts.Remove(key);
				Save();
			}
		}

		public bool HasInt(string key)
		{
			return _settingsContainer.storedInts.ContainsKey(key);
		}

		public string GetString(string key, string defaultValue = "")
		{
			if (HasString(key))
			{
				return _settingsContainer.storedStrings[key];
			}
			return defaultValue;
		}

		public void SetString(string key, string value)
		{
			if (HasString(key))
			{
				_settingsContainer.storedStrings[key] = value;
			}
			else
			{
				_settingsContainer.storedStrings.Add(key, value);
			}

			Save();
		}

		public void DeleteString(string key)
		{
			if (HasString(key))
			{
				_settingsContainer.storedStrings.Remove(key);
				Save();
			}
		}

		public bool HasString(string key)
		{
			return _settingsContainer.storedStrings.ContainsKey(key);
		}

		public bool GetBool(string key, bool defaultValue = false)
		{
			if (HasBool(key))
			{
				return _settingsContainer.storedBools[key];
			}

			return defaultValue;
		}

		public void SetBool(string key, bool value)
		{
			if (HasBool(key))
			{
				_settingsContainer.storedBools[key] = value;
			}
			else
			{
				_settingsContainer.storedBools.Add(key, value);
			}

			Save();
		}

		public void DeleteBool(string key)
		{
			if (HasBool(key))
			{
				_settingsContainer.storedBools.Remove(key);
				Save();
			}
		}

		public bool HasBool(string key)
		{
			return _settingsContainer.storedBools.ContainsKey(key);
		}

		/// <summary>
		/// Serializes the whole container and replaces the file contents; an IO failure in
		/// File.WriteAllText propagates to the calling setter.
		/// </summary>
		private void Save()
		{
			var settings = new JsonSerializerSettings();
			settings.ContractResolver = new PrivateSettersContractResolver();

			string json = JsonConvert.SerializeObject(_settingsContainer);
			File.WriteAllText(_filePath, json);
		}

		/// <summary>
		/// Public fields let Json.NET round-trip the maps by name, and the initializers leave an
		/// empty map when the JSON omits one.
		/// </summary>
		private class SettingsContainer
		{
			public Dictionary<string, string> storedStrings = new Dictionary<string, string>();
			public Dictionary<string, int> storedInts = new Dictionary<string, int>();
			public Dictionary<string, float> storedFloats = new Dictionary<string, float>();
			public Dictionary<string, bool> storedBools = new Dictionary<string, bool>();
		}

	}
}
