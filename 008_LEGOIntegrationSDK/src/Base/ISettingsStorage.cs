namespace LEGO.IntegrationSDK.Base
{
    /// <summary>
    /// Interface that defines a settings storage. SDK is supplied with
    /// a platform dependent settings storage and is configured to use it.
    /// Platforms can choose to replace the storage with one which can better
    /// suit their specific needs during their bootstrap process.
    /// </summary>
    public interface ISettingsStorage
    {
        /// <summary>
        /// Initializes configuration storage.
        /// This must be called before any other methods on the interface.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Clears all registered keys from the settings storage
        /// </summary>
        void DeleteAll();

        /// <summary>
        /// Each getter returns its defaultValue when the key is absent. Values are stored per type,
        /// so each type has its own Has and Delete methods.
        /// </summary>
        float GetFloat(string key, float defaultValue = 0);
        int GetInt(string key, int defaultValue = 0);
        string GetString(string key, string defaultValue = "");
        bool GetBool(string key, bool defaultValue = false);
        void SetFloat(string key, float value);
        void SetInt(string key, int value);
        void SetString(string key, string value);
        void SetBool(string key, bool value);
        void DeleteFloat(string key);
        void DeleteInt(string key);
        void DeleteString(string key);
        void DeleteBool(string key);
        bool HasFloat(string key);
        bool HasInt(string key);
        bool HasString(string key);
        bool HasBool(string key);
    }
}
