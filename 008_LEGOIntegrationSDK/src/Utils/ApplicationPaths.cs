/*
 * Builds the file system paths the SDK uses for cached configuration, baked setup data and Android
 * manifest files, and maps each configuration type to its relative file name. Cached configs live
 * under a Configs folder in persistent data, or in the temporary cache on tvOS, and the static
 * constructor creates that folder before any member is used. The other paths hang off the
 * project's data path, under LEGO/BaseSDK or Plugins/Android.
 */
using LEGO.IntegrationSDK.Base.Configuration;
using UnityEngine;
using System.IO;

namespace LEGO.IntegrationSDK.Utils
{
    public static class ApplicationPaths
    {
        /// <summary>
        /// These relative names include subfolders and the extension. LEGORoot.ClearCachedConfigs
        /// repeats them without the extension.
        /// </summary>
        private const string APPLICATION_CONFIGURATION_NAME = "LEGOSDK/Prod/ApplicationConfiguration.json";
        private const string OPEN_ID_CONFIGURATION_NAME = "LEGOSDK/Prod/OpenIDConfiguration.json";
        private const string JWKS_CONFIGURATION_NAME = "LEGOSDK/QA/JWKSConfiguration.json";
        private const string URL_CONFIGURATION_NAME = "LEGOSDK/URLConfiguration.json";

        private const string SAVED_FILES_DIRECTORY = "LEGO/BaseSDK/";

        private const string CONFIGS_CACHE_DIRECTORY = "Configs";
        private const string CONFIGS_BAKED_DIRECTORY = "Resources/";

        private const string PLUGINS_DIRECTORY_ANDROID = "Plugins/Android/";

        private const string ACTUAL_ANDROID_MANIFEST = "AndroidManifest.xml";
        private const string RESOURCE_ANDROID_MANIFEST_TEMPLATE = "AndroidManifestTemplate";

        public const string RESOURCES_LEGO_IMAGE_PATH = "Textures/LEGOLogoImage";
        public const string RESOURCES_SDK_INFO_PATH = "SDKInfo";
        public const string RESOURCE_LOCALE_LIST_PATH = "FullySupportedLocales";


        public const string INTEGRATION_PREFABS_FOLDER_PATH = "Prefabs";

        public const string HUB_CONTAINER_PATH = "Packages/com.lego.sdk.base/Runtime/Prefabs";
        public const string HUB_CONTAINER_NAME = "/LEGORoot.prefab";

        public const string SUPPORTED_LOCALES_FILE_NAME = "DefaultSupportedLocales";

        static ApplicationPaths()
        {
            // Runs once, before the first access to any member, so callers writing into the cache
            // path find the folder present.
            if (!Directory.Exists(GetCachedConfigsPaths()))
                Directory.CreateDirectory(GetCachedConfigsPaths());
        }

        /// <summary>
        /// The result nests LEGOSDK/Prod under the cache folder, as LEGORoot.ClearCachedConfigs
        /// expects.
        /// </summary>
        public static string GetApplicationConfigurationPath()
        {
            return Path.Combine(GetCachedConfigsPaths(), APPLICATION_CONFIGURATION_NAME);
        }

        public static string GetSavedFilesBasePath()
        {
            return Path.Combine(Application.dataPath, SAVED_FILES_DIRECTORY);
        }

        public static string GetBakedSetupDataPath()
        {
            // Path.Combine joins the pieces into <dataPath>/LEGO/BaseSDK/Resources/.
            // GetBakedConfigsPath builds the same string.
            return Path.Combine(Application.dataPath, SAVED_FILES_DIRECTORY, CONFIGS_BAKED_DIRECTORY);
        }

        public static string GetBakedConfigsPath()
        {
            return Path.Combine(Application.dataPath, SAVED_FILES_DIRECTORY, CONFIGS_BAKED_DIRECTORY);
        }

        public static string GetCachedConfigsPaths()
        {
            // tvOS uses the temporary cache path instead of persistent data. The same choice
            // decides where ClearCachedConfigs deletes files.
            if (Application.platform != RuntimePlatform.tvOS)
            {
                return Path.Combine(Application.persistentDataPath, CONFIGS_CACHE_DIRECTORY);
            }
            else
            {
                return Path.Combine(Application.temporaryCachePath, CONFIGS_CACHE_DIRECTORY);
            }
        }

        public static string GetConfigurationName<T>(T config) where T : GenericConfiguration
        {
            // The choice is made by the generic argument T, matched exactly, not by config's
            // runtime type. A caller holding a variable typed GenericConfiguration, or a subclass
            // type, therefore falls through to the JWKS name.
            if (typeof(T) == typeof(ApplicationConfiguration))
            {
                return APPLICATION_CONFIGURATION_NAME;
            }

            if (typeof(T) == typeof(OpenIDConfiguration))
            {
                return OPEN_ID_CONFIGURATION_NAME;
            }

            if (typeof(T) == typeof(UrlConfiguration))
            {
                return URL_CONFIGURATION_NAME;
            }

            // Last option is the JWKS type configuration
            return JWKS_CONFIGURATION_NAME;
        }

        public static string GetAndroidPluginsDirectoryPath()
        {
            return Path.Combine(GetSavedFilesBasePath(), PLUGINS_DIRECTORY_ANDROID);
        }

        public static string GetAndroidPluginsDirectoryPathInAssets(bool canReturnNull = true)
        {
            // Creates the Plugins/Android folder under the data path as a side effect. It then
            // returns the manifest path if that file exists; otherwise it returns null by default,
            // or the would-be path when canReturnNull is false.
            string path = Path.Combine(Application.dataPath, PLUGINS_DIRECTORY_ANDROID);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(path, ACTUAL_ANDROID_MANIFEST);

            if (File.Exists(path))
            {
                return path;
            }
            else
            {
                if (canReturnNull)
                {
                    return null;
                }
                else
                {
                    return path;
                }
            }
        }

        public static string GetAndroidManifestPath()
        {
            // Points under LEGO/BaseSDK/Plugins/Android, unlike the data-path-level folder used by
            // GetAndroidPluginsDirectoryPathInAssets.
            return Path.Combine(GetAndroidPluginsDirectoryPath(), ACTUAL_ANDROID_MANIFEST);
        }
    }
}
