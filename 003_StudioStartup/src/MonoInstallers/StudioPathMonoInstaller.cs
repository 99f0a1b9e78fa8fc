/*
 * Reads path settings assigned in the Unity inspector and binds each one into the Zenject
 * container as its own typed StudioPath value, so consumers such as startup steps can request a
 * specific directory by type. Each binding is a single non-lazy instance built with the path
 * string as its constructor argument. The first group passes inspector paths unchanged, while the
 * later group makes them absolute first. OnValidate checks a set of these fields in the editor and
 * throws one exception naming every empty one.
 */
using StudioPath = Script.Supports.StudioPath;
using Studio.Application.Utility;
using Studio.PriviNexAPI;
using Studio.Common.Path;
using Studio.Startup.Utility;
using UnityEngine;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    //Installs Application Paths with Zenject for use throughout the app.
    public class StudioPathMonoInstaller : MonoInstaller
    {
        /// <summary>
        /// Each of these fields is read only through its Path property; that string is what the
        /// matching StudioPath type receives as its constructor argument.
        /// </summary>
        [Tooltip("Root path to the Studio App's Data")] [SerializeField]
        private DynamicPathBase _appFolderPath;

        [Tooltip("Path to the Studio App's Data")] [SerializeField]
        private DynamicPathBase _appDataFolderPath;

        /// <summary>
        /// Bound unchanged as StudioPath.CurrentDirectory, the base onto which
        /// ApplyPatcherUpdateStep concatenates zip entry names, so its value needs a trailing
        /// separator.
        /// </summary>
        [Tooltip("Current Directory to Studio App")] [SerializeField]
        private DynamicPathBase _currentDirectory;

        [Tooltip("Path where custom parts are stored (the parent directory for colliders and connectivity).")]
        [SerializeField]
        private DynamicPathBase _customPartsPath;

        /// <summary>
        /// Feeds OfficialBrickPartsDirectory, whereas _officialBricksPath feeds
        /// OfficialBricksDirectory; the two type names differ by one word, so check which field
        /// goes with which type when editing.
        /// </summary>
        [Tooltip("Path where the data for official parts are stored.")] [SerializeField]
        private DynamicPathBase _officialPartsPath;

        [Tooltip("Path where colliders for custom parts are stored.")] [SerializeField]
        private DynamicPathBase _customColliderPath;

        [Tooltip("Path where colliders for official parts are stored.")] [SerializeField]
        private DynamicPathBase _officialColliderPath;

        [Tooltip("Path where connectivity for official parts are stored.")] [SerializeField]
        private DynamicPathBase _officialConnectivityPath;

        [Tooltip("Path where official bricks are stored.")] [SerializeField]
        private DynamicPathBase _officialBricksPath;

        [Tooltip("Path where connectivity for custom parts are stored.")] [SerializeField]
        private DynamicPathBase _customConnectivityPath;

        /// <summary>
        /// A UnityTemporaryCachePath rather than a DynamicPathBase. Its path is bound as
        /// TemporaryCacheDirectory and also given to WebRequest at the end of InstallBindings.
        /// </summary>
        [Tooltip("Path where temporary files are saved.")] [SerializeField]
        private UnityTemporaryCachePath _temporaryCachePath;

        [Tooltip("Path where thumbnail cache are saved.")] [SerializeField]
        private DynamicPathBase _thumbnailCachePath;

        [Tooltip("Path where cached Stud.io Application data are saved.")] [SerializeField]
        private DynamicPathBase _cachedApplicationDataDirectory;

        [Tooltip("Path to cached gallery models.")] [SerializeField]
        private DynamicPathBase _cachedGalleryDataDirectory;

        /// <summary>
        /// A PartnerToolCompilerFlagPathSelector rather than a DynamicPathBase. OnValidate passes
        /// it where a DynamicPathBase is expected, and its path goes through GetFullPath before
        /// binding.
        /// </summary>
        [Tooltip("Path to LDraw library.")] [SerializeField]
        private PartnerToolCompilerFlagPathSelector _ldrawHomeDirectory;

        [Tooltip("Path to new parts directory.")] [SerializeField]
        private DynamicPathBase _newPartsDirectory;

        [Tooltip("Path where new parts are downloaded.")] [SerializeField]
        private DynamicPathBase _newPartsUpdatesDirectory;

        [Tooltip("Path to patcher directory.")] [SerializeField]
        private DynamicPathBase _patcherDirectory;

        /// <summary>
        /// This path is the one ApplyPatcherUpdateStep receives as StudioPath.PatcherUpdateZipFile,
        /// then reads, extracts and deletes.
        /// </summary>
        [Tooltip("Path to patcher update zip file.")] [SerializeField]
        private DynamicPathBase _patcherUpdateZipFile;

        [Tooltip("Path to the directory where contest submodel parts are cached.")] [SerializeField]
        private DynamicPathBase _cachedContestSubmodelPartsDirectory;

        /// <summary>
        /// Bind the path values in the zenject container
        /// </summary>
        public override void InstallBindings()
        {
            //Bind all the StudioPaths so that they can be injected in other places
            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.ThumbnailCacheDirectory, StudioPath.ThumbnailCacheDirectory>(Container)
                           ?.AsSingle().WithArguments(_thumbnailCachePath.Path).NonLazy();
            // The null-conditional chain means that when the helper returns null for a type, this
            // installer configures nothing more for it, leaving whatever binding the container
            // already holds.
            ZenjectUtility
                .BindInterfacesAndSelfToIfNotBound<StudioPath.TemporaryCacheDirectory, StudioPath.TemporaryCacheDirectory>(
                    Container)?.AsSingle().WithArguments(_temporaryCachePath.Path).NonLazy();

            // AppDirectory is what ApplyPatcherUpdateStep passes to StudioLauncherUtility after
            // applying a patch.
            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.AppDirectory, StudioPath.AppDirectory>(Container)
                           ?.AsSingle().WithArguments(_appFolderPath.Path).NonLazy();

            ZenjectUtility
                .BindInterfacesAndSelfToIfNotBound<StudioPath.AppDataDirectory, StudioPath.AppDataDirectory>(Container)?
                .AsSingle().WithArguments(_appDataFolderPath.Path).NonLazy();

            ZenjectUtility
                .BindInterfacesAndSelfToIfNotBound<StudioPath.CustomPartsDirectory, StudioPath.CustomPartsDirectory>(
                    Container)?.AsSingle().WithArguments(_customPartsPath.Path).NonLazy();

            ZenjectUtility
                .BindInterfacesAndSelfToIfNotBound<StudioPath.CustomColliderDirectory,
                    StudioPath.CustomColliderDirectory>(Container)?.AsSingle()
                .WithArguments(_customColliderPath.Path).NonLazy();

            ZenjectUtility
                .BindInterfacesAndSelfToIfNotBound<StudioPath.CustomConnectivityDirectory,
                    StudioPath.CustomConnectivityDirectory>(Container)?.AsSingle()
                .WithArguments(_customConnectivityPath.Path).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.OfficialBrickPartsDirectory,
                    StudioPath.OfficialBrickPartsDirectory>(Container)?.AsSingle()
                .WithArguments(_officialPartsPath.Path).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.OfficialBrickColliderDirectory,
                StudioPath.OfficialBrickColliderDirectory>(Container)?.AsSingle().WithArguments(_officialColliderPath.Path).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.OfficialBrickConnectivityDirectory,
                    StudioPath.OfficialBrickConnectivityDirectory>(Container)?.AsSingle()
                .WithArguments(_officialConnectivityPath.Path).NonLazy();

            ZenjectUtility
                .BindInterfacesAndSelfToIfNotBound<StudioPath.OfficialBricksDirectory,
                    StudioPath.OfficialBricksDirectory>(Container)?.AsSingle().WithArguments(_officialBricksPath.Path).NonLazy();

            // Bound without GetFullPath, so a relative value stays relative and is resolved by
            // whoever later uses it.
            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.CurrentDirectory,
                StudioPath.CurrentDirectory>(Container)?.AsSingle().WithArguments(_currentDirectory.Path).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.CachedApplicationDataDirectory,
                    StudioPath.CachedApplicationDataDirectory>(Container)?.AsSingle()
                .WithArguments(_cachedApplicationDataDirectory.Path).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.CachedGalleryDataDirectory,
                    StudioPath.CachedGalleryDataDirectory>(Container)?.AsSingle()
                .WithArguments(_cachedGalleryDataDirectory.Path).NonLazy();

            // From here on, each path goes through Path.GetFullPath, which resolves a relative
            // value against the process working directory at install time. For example, "LDraw"
            // with working directory /app becomes /app/LDraw.
            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.LDrawHomeDirectory,
                    StudioPath.LDrawHomeDirectory>(Container)?.AsSingle()
                .WithArguments(System.IO.Path.GetFullPath(_ldrawHomeDirectory.Path)).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.NewPartsDirectory,
                    StudioPath.NewPartsDirectory>(Container)?.AsSingle()
                .WithArguments(System.IO.Path.GetFullPath(_newPartsDirectory.Path)).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.NewPartsUpdatesDirectory,
                    StudioPath.NewPartsUpdatesDirectory>(Container)?.AsSingle()
                .WithArguments(System.IO.Path.GetFullPath(_newPartsUpdatesDirectory.Path)).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.PatcherDirectory,
                    StudioPath.PatcherDirectory>(Container)?.AsSingle()
                .WithArguments(System.IO.Path.GetFullPath(_patcherDirectory.Path)).NonLazy();

            // The zip path is made absolute while CurrentDirectory is not. In
            // ApplyPatcherUpdateStep the zip is therefore found by absolute path, while extracted
            // files are placed under the current directory string as given.
            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.PatcherUpdateZipFile,
                    StudioPath.PatcherUpdateZipFile>(Container)?.AsSingle()
                .WithArguments(System.IO.Path.GetFullPath(_patcherUpdateZipFile.Path)).NonLazy();

            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<StudioPath.CachedContestSubmodelPartsDirectory,
                    StudioPath.CachedContestSubmodelPartsDirectory>(Container)?.AsSingle()
                .WithArguments(System.IO.Path.GetFullPath(_cachedContestSubmodelPartsDirectory.Path)).NonLazy();

            // Runs after all bindings and gives WebRequest the same temporary cache path bound
            // above as TemporaryCacheDirectory, so both use one folder.
            WebRequest.OverrideTemporaryCachePath(_temporaryCachePath.Path);
        }

        /// <summary>
        /// Checks if all the settings are assigned in the inspector.
        /// </summary>
        private void OnValidate()
        {
            // Results are combined with |= rather than returning at the first hit, so every listed
            // field is checked and each missing one is named in the same message.
            var isAnyMissing = false;

            var missingSettingsStringBuilder = new System.Text.StringBuilder();


            // The temporary cache and LDraw fields are of other types but are passed here as
            // DynamicPathBase, and their Path is checked the same way.
            isAnyMissing |= IsMissingReference(_temporaryCachePath, nameof(_temporaryCachePath), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_appFolderPath, nameof(_appFolderPath), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_appDataFolderPath, nameof(_appDataFolderPath), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_customColliderPath, nameof(_customColliderPath), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_currentDirectory, nameof(_currentDirectory), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_cachedApplicationDataDirectory, nameof(_cachedApplicationDataDirectory), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_customConnectivityPath, nameof(_customConnectivityPath), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_ldrawHomeDirectory, nameof(_ldrawHomeDirectory), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_patcherDirectory, nameof(_patcherDirectory), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_patcherUpdateZipFile, nameof(_patcherUpdateZipFile), missingSettingsStringBuilder);
            isAnyMissing |= IsMissingReference(_cachedContestSubmodelPartsDirectory, nameof(_cachedContestSubmodelPartsDirectory), missingSettingsStringBuilder);


            if (isAnyMissing)
            {
                // If _patcherDirectory and _patcherUpdateZipFile are both empty, the message ends
                // "Missing Settings: _patcherDirectory, _patcherUpdateZipFile, " with the trailing
                // separator kept.
                throw new ZenjectException(
                    $"The following settings have not been configured in the {nameof(MonoInstaller)}. \n Scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} \n Missing Settings: {missingSettingsStringBuilder}");
            }
        }

        /// <summary>
        /// Reports a field as missing and appends its name when the reference is null or its Path
        /// is null or empty. Every name is followed by ", ", so the list always ends with a
        /// separator.
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName,
            System.Text.StringBuilder sb)
        {
            // A path made only of spaces passes this check, since only null and empty are
            // rejected.
            if (fieldReference != null && !string.IsNullOrEmpty(fieldReference.Path))
            {
                return false;
            }

            sb.Append($"{fieldName}, ");

            return true;
        }
    }
}
