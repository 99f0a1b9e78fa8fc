/*
 * Process-wide static configuration for the SDK: the GO URL, locale settings, guest and permission
 * flags, ID login and China-build options. Values start from field initializers, the static
 * constructor resets three lists, and Init then overwrites the settings, either when called
 * directly or through Load. Load reads a JSON text asset from Resources and falls back to
 * "DefaultSupportedLocales" when that text is empty. Save snapshots the current static values into
 * the nested SerializableSetupData and writes them as JSON to the baked setup-data folder.
 * OverrideSetupData changes the file name that both Save and Load use from then on.
 */
using LEGO.IntegrationSDK.Utils;
using LEGO.IntegrationSDK.Utils.JSON;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Setup
{
    public static class SetupData
    {
        /// <summary>
        /// Only Save appends this extension. Load passes the bare name, because Resources.Load
        /// takes asset paths without extensions.
        /// </summary>
        private static readonly string SETUP_DATA_EXTENSION = ".json";
        #region Fields

        public static string GOUrl = "https://company.example/go/249/1/";
        public static bool UseLocaleForAppConfigUrl;
        public static bool AllowGuestAccount = false;

        public static List<string> SupportedLocales = new List<string>() { "en_us" };
        public static string FallbackLocale = "en_us";
        public static string OverrideLocale;

        public static bool AskPermissionsAtStartup;

        public static bool UseLegoID = true;

        public static bool IsChinaBuild = false;
        public static List<string> ChinaAppConfigs = new List<string>();

        #endregion

        #region File loading

        private static string _setupDataFile = "SetupData";

        #endregion

        #region Initialization
        /// <summary>
        /// Static field initializers run before this body, so after type initialization
        /// SupportedLocales and ChinaAppConfigs are empty lists, not {"en_us"}, and _chinaLocales
        /// holds {"en_us","zh_tw","zh_hk","zh_cn"} in that order.
        /// </summary>
        static SetupData()
        {
            SupportedLocales = new List<string>();
            ChinaAppConfigs = new List<string>();
            _chinaLocales = new List<string> { "en_us", "zh_tw", "zh_hk", "zh_cn" };
        }

        /// <summary>
        /// The parameters shadow the static fields, which is why most assignments need the
        /// SetupData prefix. ChinaAppConfigs and UseLegoID have no parameter of the same name, so
        /// they bind to the statics directly. Scalar values and strings always overwrite, even with
        /// null. The lists are stored by reference and are kept unchanged when the argument is null
        /// or empty.
        /// </summary>
        public static void Init(
            string GOUrl,
            bool UseLocaleForAppConfigUrl,
            bool AllowGuestAccount,
            List<string> SupportedLocales,
            string FallbackLocale,
            string OverrideLocale,
            bool AskPermissionsAtStartup,
            bool useLegoId,
            bool IsChinaBuild,
            List<string> ChinaGOUrls
        )
        {
            SetupData.GOUrl = GOUrl;
            SetupData.UseLocaleForAppConfigUrl = UseLocaleForAppConfigUrl;
            SetupData.AllowGuestAccount = AllowGuestAccount;

            // For example, passing an empty list leaves the current SupportedLocales as they are
            // instead of clearing them.
            if (SupportedLocales != null && SupportedLocales.Count > 0)
            {
                SetupData.SupportedLocales = SupportedLocales;
            }

            if (ChinaGOUrls != null && ChinaGOUrls.Count > 0)
            {
                ChinaAppConfigs = ChinaGOUrls;
            }

            SetupData.FallbackLocale = FallbackLocale;
            SetupData.OverrideLocale = OverrideLocale;
            SetupData.AskPermissionsAtStartup = AskPermissionsAtStartup;
            UseLegoID = useLegoId;
            SetupData.IsChinaBuild=IsChinaBuild;
        }

        /// <summary>
        /// Called by Load. It forwards every deserialized field to the public Init, so the same
        /// null and empty-list rules apply.
        /// </summary>
        private static void Init(SerializableSetupData s)
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, " setupdata init through serializing ");
            Init(s.GOUrl, s.UseLocaleForAppConfigUrl, s.AllowGuestAccount, s.SupportedLocales, s.FallbackLocale, s.OverrideLocale, s.AskPermissionsAtStartup, s.UseLegoID, s.IsChinaBuild, s.ChinaAppConfigs);
        }
        /// <summary>
        /// Takes effect on the next Save or Load. It does not reload anything itself.
        /// </summary>
        public static void OverrideSetupData(string overrideFileName)
        {
            _setupDataFile = overrideFileName;
        }
        #endregion

        #region Save/Load

        public static List<string> _chinaLocales = new List<string> { "zh_tw", "zh_hk", "zh_cn", "en_us" };

        /// <summary>
        /// Both Save and Load use PrivateSettersContractResolver, so they apply the same member
        /// contract. File.WriteAllText replaces any existing file of the same name.
        /// </summary>
        public static void Save()
        {
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new PrivateSettersContractResolver();
            string data = JsonConvert.SerializeObject(new SerializableSetupData(), settings);
            string path = ApplicationPaths.GetBakedSetupDataPath();
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            File.WriteAllText(Path.Combine(path, _setupDataFile + SETUP_DATA_EXTENSION), data);
            LEGODebugLogger.LegoDebug(LogCategory.Info, " Saving setup data to " + path);

        }

        /// <summary>
        /// Returns false when loading the asset throws or when no non-empty text is found. It
        /// returns true once Init has run with the parsed values.
        /// </summary>
        public static bool Load()
        {
            string data = "";
            try
            {
                var dataFile = Resources.Load<TextAsset>(_setupDataFile);
                if (dataFile != null)
                    data = dataFile.text;
            }
            catch (System.Exception e)
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, _setupDataFile + " encountered an error " + e.Message);
                return false;
            }

            // Runs when the named asset is missing or its text is empty.
            if (string.IsNullOrEmpty(data)) //load a default file if we didn't find it 
                data = Resources.Load<TextAsset>("DefaultSupportedLocales").text;

            if (!string.IsNullOrEmpty(data))
            {
                var settings = new JsonSerializerSettings();
                settings.ContractResolver = new PrivateSettersContractResolver();
                LEGODebugLogger.LegoDebug(LogCategory.Info, " setupdata serialized " + data);
                // Newtonsoft creates the object with its parameterless constructor, which copies
                // the current static values, and then fills only the fields present in the JSON.
                // Fields missing from the file therefore keep their current values.
                var sData = JsonConvert.DeserializeObject<SerializableSetupData>(data, settings);
                Init(sData);
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, _setupDataFile + " is empty");
                return false;
            }

            return true;
        }
        #endregion

        #region Private Serializable Class
        /// <summary>
        /// A serializable snapshot of the static settings. Its constructor copies the current
        /// statics, so Save writes them and deserialization starts from them.
        /// </summary>
        private class SerializableSetupData
        {
            public string GOUrl;
            public bool UseLocaleForAppConfigUrl;
            public bool AllowGuestAccount;

            public List<string> SupportedLocales;
            public string FallbackLocale;
            public string OverrideLocale;
            public bool AskPermissionsAtStartup;
            public bool UseLegoID;
            public bool IsChinaBuild;
            public List<string> ChinaAppConfigs;


            public SerializableSetupData()
            {
                GOUrl = SetupData.GOUrl;
                UseLocaleForAppConfigUrl = SetupData.UseLocaleForAppConfigUrl;
                AllowGuestAccount = SetupData.AllowGuestAccount;
                SupportedLocales = SetupData.SupportedLocales;
                FallbackLocale = SetupData.FallbackLocale;
                OverrideLocale = SetupData.OverrideLocale;
                AskPermissionsAtStartup = SetupData.AskPermissionsAtStartup;
                UseLegoID = SetupData.UseLegoID;
                IsChinaBuild= SetupData.IsChinaBuild;
                ChinaAppConfigs = SetupData.ChinaAppConfigs;
            }
        }
        #endregion
    }
}
