using System;

namespace Script.Preference
{
  /// <summary>
  /// Store part replacements for LEGO sets organized by file path.
  ///
  /// This service is <b>NOT</b> backed by user preferences. Data is kept in memory and cleared on startup.
  ///
  /// </summary>
  public interface ILEGOSetPartReplacementPreferences
  {
    /// <summary>
    /// Both values are passed so a handler can compare before and after.
    /// </summary>
    public delegate void ChangeCallback(string key, string oldValue, string newValue);
    
    /// <summary>
    /// Raised before the stored value changes; ValueChanged is raised afterwards.
    /// </summary>
    event ChangeCallback ValueChanging;
    event ChangeCallback ValueChanged;
    
    bool TryGetValue(String key, out String value);
    void SetValue(String key, String value);
    
  }
}
