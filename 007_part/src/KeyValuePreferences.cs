using UnityEngine;

/// <summary>
/// Settings kept in the player prefs under keys prefixed with the group's name.
/// </summary>
public class KeyValuePreferences
{
	private readonly string m_Name;

	public KeyValuePreferences(string name)
	{
		m_Name = name;
	}

	protected bool GetPlayerPrefBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(m_Name + "." + key, defaultValue ? 1 : 0) != 0;
	}

	protected void SetPlayerPrefBool(string key, bool value)
	{
		PlayerPrefs.SetInt(m_Name + "." + key, value ? 1 : 0);
		PlayerPrefs.Save();
	}
}
