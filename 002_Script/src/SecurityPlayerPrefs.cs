using UnityEngine;

/// <summary>
/// Player prefs for values that must not be read as plain text; init prepares the store.
/// </summary>
public static class SecurityPlayerPrefs
{
    public static bool IsInitialized { get; private set; }

    public static void init()
    {
        if (IsInitialized)
            return;
        PlayerPrefs.Save();
        IsInitialized = true;
    }
}
