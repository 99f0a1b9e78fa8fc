namespace Script.Preference.PriviNexConfig
{
    /// <summary>
    /// Turns a config object into the one string a player pref keeps, and back.
    /// </summary>
    public abstract class BaseConfigSettingFormatter<T>
    {
        protected string InvalidParsedTokensMessage => "The stored " + typeof(T).Name + " setting does not have the expected number of values.";

        public abstract T ParseSettingsValues(string settingValues);

        public abstract string WriteToString(T configData);
    }
}
