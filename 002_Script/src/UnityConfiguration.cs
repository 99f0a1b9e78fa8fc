/*
 * Runs the application's startup sequence from a scene object. After Zenject fills the fields,
 * Start fires the start signal and launches one async chain. That chain shows the analytics
 * consent dialog if needed, applies a downloaded patcher archive, and shows service-status and
 * critical notifications and update prompts. It then refreshes replace info, parts and contest
 * data, prepares the parts database and loads build scene 1. Version, status and notification
 * requests start before the consent dialog so they overlap it. Each phase has its own error
 * handler, and choosing to update or exit throws OperationCanceledException, which the startup
 * handlers rethrow so the chain stops there.
 */
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Script.PriviNex.Analytics;
using Script.FeatureManagement;
using Script.Patcher;
using Script.Physics;
using Script.Preference;
using Script.Services;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Utility;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.Common.Client;
using Studio.DataModel.Info;
using Studio.DataModel.Version;
using Studio.Supports.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using PartnerTool.OfficialBricks;

public class UnityConfiguration : MonoBehaviour {
    BLBrickMetaInfoManager _brickMetaInfoManager = null;
    IUnityAnalyticsConsentController.Factory _consentControllerFactory;
    IContestPaletteUpdateService _contestPaletteUpdater = null;
    /// <summary>
    /// Zip entry names are joined to this path by plain concatenation, so it needs a trailing
    /// separator for extracted paths to land inside it.
    /// </summary>
    string _currentDirectoryPath = null;
    /// <summary>
    /// ApplyPatcherUpdateIfExist deletes this archive after extracting it, and leaves it on disk
    /// when a target file is not writable.
    /// </summary>
    string _patcherUpdateZipFilePath = null;

    INetworkRepository _networkRepository = null;
    IPartsUpdateService _newPartsUpdater = null;
    PartIdInfoManager _partIdInfoManager = null;
    List<IPhysicsDatabaseService> _physicsDatabaseServices = null;
    Preferences _preferences = null;
    IReplaceInfoUpdateService _replaceInfoUpdater = null;
    SignalBus _signalBus = null;
    IStudioAnalyticsService _studioAnalyticsService = null;
    IStudioVersionInfoService _studioVersionInfoService = null;
    IUnityAnalyticsPreferences _unityAnalyticsPreferences = null;
    ICriticalNotificationService _notificationService;
    IStatusAPI _statusAPI;
    ICriticalNotificationController.Factory _notificationControllerFactory;
    IOkayDialog.Factory _okayDialogFactory;
    IStudioPartRevisionInfoService _studioPartRevisionInfoService;
    IOfficialPartsUpdater _officialBricksUpdater;
    IFeatureFlags _featureFlags;

    /// <summary>
    /// Set once HandleStartupError has handled a first error or the version-status popup has been
    /// shown; after that, HandleStartupError only logs.
    /// </summary>
    bool _hasShownConnectionIssuePopup = false;

    /// <summary>
    /// Name of a zip entry listing files to delete, one per line; HandleFileDeletionForPatcher
    /// reads it and the extraction pass never writes it out.
    /// </summary>
    public const string DeletionFileName = "delete.txt";
    /// <summary>
    /// Zip entries whose comment equals this string are skipped during extraction.
    /// </summary>
    public const string DeletionCommentString = "Deleted";

    /// <summary>
    /// Created in Awake and cancelled in OnDestroy; its token flows through the startup chain, so
    /// destroying the object stops the chain at its next ThrowIfCancellationRequested or
    /// cancellable yield.
    /// </summary>
    CancellationTokenSource _cancellationTokenSource;

    const string k_VersionNotificationTitle = "Unsupported Studio Version";
    /// <summary>
    /// {0} takes the sunset date as a short date string; this text is used only for a Deprecated
    /// status that carries a SunsetDate.
    /// </summary>
    const string k_DeprecatedNotificationContentFormat = "<p>The version of Studio you are using is no longer supported. Please update by {0} to continue using online features.</p>";
    const string k_SunsetNotificationContent = "<p>The version of Studio you are using is no longer supported. Please update to the latest version to continue using online features. You may continue to use this version of Studio, but online functionality will not work.</p>";
    const string k_VersionNotificationConfirmText = "OK";
    const string k_VersionNotificationUpdateText = "Update";
    const string k_VersionNotificationLinkText = "Download page";
    const string k_VersionNotificationLinkUrl = "https://www.vendor.example/v3/studio/download.page";

    /// <summary>
    /// Shared dialog data, shown both when the device reports no network and when a
    /// ConnectionException reaches HandleStartupError.
    /// </summary>
    static readonly IOkayDialog.InitializationData s_ConnectionErrorData = new IOkayDialog.InitializationData {
        Title = "Connection Error",
        Content = "There was an error connecting to Studio's backend services. Please check your internet connection and try again. You may continue to use Studio, but online functionality will not work."
    };

    static readonly IOkayDialog.InitializationData s_APIErrorData = new IOkayDialog.InitializationData {
        Title = "Backend Error",
        Content = "There was a problem with Studio's backend services. You may continue to use Studio, but online functionality may not work correctly."
    };

    /// <summary>
    /// Zenject method injection; Awake reads _preferences, so it relies on this having run first.
    /// Only the Path strings of CurrentDirectory and PatcherUpdateZipFile are kept.
    /// </summary>
    [Inject]
    public void Init(
        Preferences preferences,
        IContestPaletteUpdateService contestPaletteUpdater,
        IStudioAnalyticsService studioAnalyticsService,
        IStudioVersionInfoService studioVersionInfoService,
        CurrentDirectory currentDirectoryPath,
        IFileSystemService fileSystemService,
        SignalBus signalBus,
        IPartsUpdateService newPartsUpdater,
        IUnityAnalyticsConsentController.Factory consentControllerFactory,
        BLBrickMetaInfoManager brickMetaInfoManager,
        IUnityAnalyticsPreferences unityAnalyticsPreferences,
        List<IPhysicsDatabaseService> physicsDatabaseServices,
        INetworkRepository networkRepository,
        IReplaceInfoUpdateService replaceInfoUpdater,
        PartIdInfoManager partIdInfoManager,
        PatcherUpdateZipFile patcherUpdateZipFile,
        ICriticalNotificationService notificationService,
        IStatusAPI statusAPI,
        ICriticalNotificationController.Factory notificationControllerFactory,
        IOkayDialog.Factory okayDialogFactory,
        IStudioPartRevisionInfoService studioPartRevisionInfoService,
        IFeatureFlags featureFlags,
        IOfficialPartsUpdater officialBricksUpdater) {
        this._preferences = preferences;
        this._contestPaletteUpdater = contestPaletteUpdater;
        this._studioAnalyticsService = studioAnalyticsService;
        this._studioVersionInfoService = studioVersionInfoService;
        this._currentDirectoryPath = currentDirectoryPath.Path;
        this._signalBus = signalBus;
        this._newPartsUpdater = newPartsUpdater;
        this._consentControllerFactory = consentControllerFactory;
        this._unityAnalyticsPreferences = unityAnalyticsPreferences;
        this._brickMetaInfoManager = brickMetaInfoManager;
        this._physicsDatabaseServices = physicsDatabaseServices;
        this._networkRepository = networkRepository;
        this._replaceInfoUpdater = replaceInfoUpdater;
        this._partIdInfoManager = partIdInfoManager;
        this._patcherUpdateZipFilePath = patcherUpdateZipFile.Path;
        _notificationService = notificationService;
        _statusAPI = statusAPI;
        _notificationControllerFactory = notificationControllerFactory;
        _okayDialogFactory = okayDialogFactory;
        _studioPartRevisionInfoService = studioPartRevisionInfoService;
        _featureFlags = featureFlags;
        _officialBricksUpdater = officialBricksUpdater;
    }

    void Awake() {
        // Sets the target frame rate from whether the window has focus right now.
        _preferences.ConfigureTargetFrameRate(Application.isFocused);
        _cancellationTokenSource = new CancellationTokenSource();
    }

    void Start() {
        // The signal fires before the startup chain starts; the chain itself is not awaited, and
        // Forget lets it run across frames after Start returns.
        _signalBus.Fire<ApplicationStartSignal>();
        CheckAnalyticsConsentThenStartStudioAsync(_cancellationTokenSource.Token).Forget();
    }

    void OnDestroy() {
        // Cancels the token used by the startup chain; StartStudioAsync and the steps it calls
        // take no token, so this does not stop them.
        _cancellationTokenSource.Cancel();
    }
    
    private async UniTask CheckAnalyticsConsentThenStartStudioAsync(CancellationToken cancellationToken)
    {
        // These three loads start before the consent dialog so their network work overlaps the
        // user's answer; CheckNotificationsAsync awaits each at most once.
        var loadPatchTask = LoadLocalAndServerVersionsAsync();
        var loadCriticalNotificationsTask = _notificationService.LoadCriticalNotificationsAsync();
        var loadStatusTask = _statusAPI.GetAPIStatusAsync(cancellationToken);

        // The consent dialog blocks startup only until HasDisplayedOptInDialog records that it has
        // been displayed.
        if (!_unityAnalyticsPreferences.HasDisplayedOptInDialog.Value)
        {
            await _consentControllerFactory.Create().WaitUntilClosed();
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Creates the progress box that later steps update through ProgressBox.current.
        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(0, 100, "Checking updates...");

        try
        {
            // The patcher archive is applied only in built players, never in the editor.
            if (!Application.isEditor)
            {
                ApplyPatcherUpdateIfExist();
            }
        }
        catch (Exception e)
        {
            // Any failure other than cancellation is logged and may show one dialog, then startup
            // moves on to the next phase.
            await HandleStartupError(e, cancellationToken);
        }

        try
        {
            await CheckNotificationsAsync(loadPatchTask, loadStatusTask, loadCriticalNotificationsTask, cancellationToken);
        }
        catch (Exception e)
        {
            await HandleStartupError(e, cancellationToken);
        }

        try
        {
            await CheckDataUpdatesAsync(cancellationToken);
        }
        catch (Exception e)
        {
            await HandleStartupError(e, cancellationToken);
        }

        // Reached only if no phase rethrew cancellation; StartStudioAsync runs without a token and
        // is not awaited.
        StartStudioAsync().Forget();
    }

    async UniTask CheckNotificationsAsync(
        UniTask<StudioPatchInfo> loadPatchTask, 
        UniTask<APIResponse<Studio.BFF.Model.APIStatusResponseDTO>> loadStatusTask, 
        UniTask<List<CriticalNotification>> loadCriticalNotificationsTask, 
        CancellationToken cancellationToken)
    {
        // With no network, one connection dialog is shown and the status, notification and update
        // steps are all skipped. The pending tasks are then never awaited, and this path does not
        // set _hasShownConnectionIssuePopup.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            await ShowOkDialog(s_ConnectionErrorData, cancellationToken);
            return;
        }
        
        // LoadLocalAndServerVersionsAsync catches its own exceptions and returns a default
        // StudioPatchInfo, so on failure this yields a value whose update flags are both false.
        var patch = await loadPatchTask;
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            // Status and notifications sit in separate try blocks, so a failed status request or
            // EnsureSuccessStatusCode exception still lets the critical notifications show.
            var status = await loadStatusTask;
            cancellationToken.ThrowIfCancellationRequested();
            status.EnsureSuccessStatusCode();
            await CheckAndShowStatusPopupAsync(status, patch, cancellationToken);
        }
        catch (Exception e)
        {
            await HandleStartupError(e, cancellationToken);
        }

        try
        {
            var notifications = await loadCriticalNotificationsTask;
            cancellationToken.ThrowIfCancellationRequested();
            await ShowCriticalNotificationsAsync(patch, notifications, cancellationToken);
        }
        catch (Exception e)
        {
            await HandleStartupError(e, cancellationToken);
        }

        // The update prompt runs last, after every notification has closed, and never in the
        // editor.
        if (!Application.isEditor)
        {
            await PromptForUpdate(patch, cancellationToken);
        }
    }

    async UniTask HandleStartupError(Exception ex, CancellationToken token)
    {
        // Cancellation, including the exception LaunchPatcherAndExit throws, is rethrown so it
        // ends the startup chain instead of being handled as a backend error.
        if (ex is OperationCanceledException)
        {
            throw ex;
        }

        Debug.LogException(ex);

        // At most one dialog per run: the flag is set even when the exception is neither a
        // connection nor an API error, so an unrecognised first error uses up the slot without a
        // dialog and later errors are only logged.
        if (!_hasShownConnectionIssuePopup)
        {
            if (ex is ConnectionException)
            {
                await ShowOkDialog(s_ConnectionErrorData, token);
            }
            else if (ex is APIException || ex is StudioWebServiceException)
            {
                await ShowOkDialog(s_APIErrorData, token);
            }

            _hasShownConnectionIssuePopup = true;
        }

        // Checked again because awaiting the dialog may outlast the object.
        token.ThrowIfCancellationRequested();
    }

    async UniTask ShowOkDialog(IOkayDialog.InitializationData data, CancellationToken token)
    {
        // Waits for the user to close the dialog; cancellation is checked only after it closes.
        var dialog = _okayDialogFactory.Create(data);
        await dialog.AwaitClose();
        token.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Opening an existing file for read and write and closing it at once tests access without
    /// changing the file; a missing, locked or protected file throws, which is logged and gives
    /// false.
    /// </summary>
    bool HasWritePermissionOnFile(string path) {
        try {
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite)) {
            }
        }
        catch (Exception e) {
            Debug.LogException(e);
            return false;
        }

        return true;
    }

    async UniTask CheckAndShowStatusPopupAsync(Studio.Common.Client.APIResponse<Studio.BFF.Model.APIStatusResponseDTO> statusResponse, StudioPatchInfo patchInfo, CancellationToken cancellationToken)
    {
        // An Active status needs no popup.
        if (statusResponse.Data.Status == Studio.BFF.Model.APIStatusTypeDTO.Active)
        {
            return;
        }

        // Deprecated with a SunsetDate gives the dated text; every other non-active case,
        // including Deprecated without a date, gives the sunset text.
        var content = statusResponse?.Data is { Status: Studio.BFF.Model.APIStatusTypeDTO.Deprecated, SunsetDate: not null }
            ? string.Format(k_DeprecatedNotificationContentFormat, statusResponse.Data.SunsetDate.Value.ToShortDateString())
            : k_SunsetNotificationContent;

        // The popup cannot be dismissed. Update is offered when newer versions exist, or always in
        // the editor; a default StudioPatchInfo has HasUpdates false, so an unknown version
        // disables Update in builds.
        var notification = new CriticalNotification
        {
            Id = null,
            Title = k_VersionNotificationTitle,
            Content = content,
            ImageUrl = null,
            ConfirmText = k_VersionNotificationConfirmText,
            EnableDismiss = false,
            DismissText = null,
            EnableUpdate = patchInfo.HasUpdates || Application.isEditor,
            UpdateText = k_VersionNotificationUpdateText,
            LinkTitle = k_VersionNotificationLinkText,
            LinkUrl = k_VersionNotificationLinkUrl
        };

        // Uses up the single error-dialog slot so a later startup error does not stack another
        // dialog on this one.
        _hasShownConnectionIssuePopup = true;
        await ShowCriticalNotificationAsync(notification, false, cancellationToken);
    }

    async UniTask ShowCriticalNotificationsAsync(StudioPatchInfo patchInfo, List<CriticalNotification> notifications, CancellationToken cancellationToken)
    {
        // Notifications are shown one after another; with three, HasMoreNotifications is true,
        // true, false.
        for (var i = 0; i < notifications.Count; i++)
        {
            var notification = notifications[i];
            var hasMoreNotifications = i < notifications.Count - 1;

            if (!Application.isEditor)
            {
                // Outside the editor, Update stays enabled only if the notification asked for it
                // and a newer version exists; this writes back into the notification object.
                notification.EnableUpdate &= patchInfo.HasUpdates;
            }

            await ShowCriticalNotificationAsync(notification, hasMoreNotifications, cancellationToken);
        }
    }

    async UniTask ShowCriticalNotificationAsync(CriticalNotification notification, bool hasMoreNotifications, CancellationToken cancellationToken)
    {
        var controller = _notificationControllerFactory.Create(new ICriticalNotificationController.InitializationData
        {
            Notification = notification,
            HasMoreNotifications = hasMoreNotifications,
        });

        var isUpdate = false;
        // The handler only records the choice; the patcher launches after the view closes, and
        // LaunchPatcherAndExit then throws OperationCanceledException up through the callers.
        controller.UpdateRequested += () => isUpdate = true;
        await controller.View.AwaitClose();
        cancellationToken.ThrowIfCancellationRequested();

        if (isUpdate)
        {
            LaunchPatcherAndExit();
        }
    }

    void ApplyPatcherUpdateIfExist() {
        Debug.Log("ApplyPatcherUpdateIfExist");
        // Up to 30 attempts, but only a ZipException retries, after 100 ms. Success, a missing
        // archive or an unwritable target all reach a break, and any other exception leaves the
        // method for the caller's handler.
        for (var i = 0; i < 30; i++) {
            try {
                if (File.Exists(_patcherUpdateZipFilePath)) {
                    var directory = _currentDirectoryPath;
                    var zip = new ZipFile(_patcherUpdateZipFilePath);
                    var isWritePermitted = true;

                    // First pass: checks write access on every existing target inside the install
                    // directory before anything is changed, so one locked file aborts the whole
                    // update instead of leaving it half applied.
                    foreach (var entry in zip) {
                        if (!IsPathInsideDirectory(directory, entry.FileName)) {
                            continue;
                        }

                        var fileExtractFolderPath = directory + entry.FileName;
                        if (File.Exists(fileExtractFolderPath) && !HasWritePermissionOnFile(fileExtractFolderPath)) {
                            isWritePermitted = false;
                            break;
                        }
                    }

                    // After a failed check the archive stays on disk and the retry loop ends.
                    if (!isWritePermitted) {
                        zip.Dispose();
                        break;
                    }

                    // Deletions from the list run before any file is extracted.
                    if (zip.ContainsEntry(DeletionFileName)) {
                        var entry = zip[DeletionFileName] as ZipEntry;
                        HandleFileDeletionForPatcher(entry);
                    }

                    // Second pass writes the files. Entries resolving outside the install
                    // directory are skipped with a warning: with directory "/opt/app/", entry
                    // "../bin/x" resolves to "/opt/bin/x" and is skipped.
                    foreach (var entry in zip) {
                        if (entry.Comment == DeletionCommentString) {
                            continue;
                        }

                        if (!IsPathInsideDirectory(directory, entry.FileName)) {
                            Debug.LogWarning($"Skipping patcher update entry outside the install directory: {entry.FileName}");
                            continue;
                        }

                        var target = directory + entry.FileName;
                        var dirName = Path.GetDirectoryName(target);

                        // Parent folders are created for every entry, directory entries included.
                        if (!Directory.Exists(dirName)) {
                            Directory.CreateDirectory(dirName);
                        }

                        // Only file entries are written, and the deletion list entry is never
                        // extracted.
                        if (!entry.IsDirectory && entry.FileName != DeletionFileName) {
                            // Deleting first matters because OpenOrCreate on an existing longer
                            // file would keep its old trailing bytes after the new content.
                            if (File.Exists(directory + entry.FileName)) {
                                File.Delete(directory + entry.FileName);
                            }

                            var stream = new FileStream(directory + entry.FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                            entry.Extract(stream);
                            stream.Close();
                        }
                    }

                    zip.Dispose();

                    // Waits one second after disposing the archive, then deletes it, so the next
                    // start finds no archive and does not apply it again.
                    System.Threading.Thread.Sleep(1000);

                    File.Delete(_patcherUpdateZipFilePath);

                    StudioLauncherLib.changePermissionOfExecutable(null);
                }
            }
            catch (ZipException e) {
                Debug.LogException(e);
                System.Threading.Thread.Sleep(100);
                continue;
            }

            break;
        }

        // Runs whether or not an archive was found or applied.
        ApplicationUtility.SwitchToThisWindow();
    }

    /// <summary>
    /// Resolves both paths to absolute form and compares prefixes without regard to case. A
    /// separator is appended to the base so "/opt/app2/a" does not match base "/opt/app". An empty
    /// directory means the working directory, and any path error logs and returns false, so the
    /// entry is skipped.
    /// </summary>
    static bool IsPathInsideDirectory(string directory, string relativePath) {
        try {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            var targetPath = Path.GetFullPath(directory + relativePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
                basePath += Path.DirectorySeparatorChar;
            }

            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception e) {
            Debug.LogException(e);
            return false;
        }
    }

    void HandleFileDeletionForPatcher(ZipEntry entry) {
        // Reads the whole deletion entry into memory, decoded as UTF-8 text below.
        var writer = new MemoryStream();
        entry.Extract(writer);

        var deletingFilenames = new List<string>();
        // Splitting on both CR and LF handles either line ending; the empty pieces this creates
        // and whitespace-only lines are dropped next, but kept names are not trimmed.
        deletingFilenames.AddRange(Encoding.UTF8.GetString(writer.ToArray()).Split('\n', '\r'));
        deletingFilenames.RemoveAll(s => (string.IsNullOrEmpty(s.Trim())));

        // Each name is used as given, so relative names resolve against the process working
        // directory; names with no file are ignored.
        foreach (var filename in deletingFilenames) {
            if (File.Exists(filename)) {
                File.Delete(filename);
            }
        }
    }

    async UniTask<StudioPatchInfo> LoadLocalAndServerVersionsAsync() {
        // Offline, the default StudioPatchInfo is returned at once: both update flags false and no
        // server version.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            return default;
        }

        // Yields so the caller gets a pending task back and can go on to the consent dialog.
        await UniTask.Yield();

        try {
            Debug.Log("CheckNewPatches");
            var localVersion = _studioVersionInfoService.ClientVersionInfo;
            Debug.Log($"Local Stud.io Version: {localVersion.version}");

            // The launch is reported only while IsReportLaunch is false, and the flag is set
            // first, so it is reported once.
            if (!_studioAnalyticsService.IsReportLaunch) {
                _studioAnalyticsService.IsReportLaunch = true;
                var localVersionInfo = localVersion?.version.ToString().Trim() ?? "null";
                var message =
                    $"Start: {localVersionInfo}, CategoryType: {_preferences.BLStudioConfig.BuildingPaletteMode}, PaletteName: {_preferences.BLStudioConfig.DefaultPalette}";
                _studioAnalyticsService.ReportLaunch(message);
            }

            StudioLauncherLib.RegisterStudioLauncherOnOSX();

            // A skipupdate launcher argument skips the server query, leaving both update flags
            // false.
            if (StudioLauncherLib.parseArguments().ContainsKey("skipupdate")) {
                Debug.Log("skip update argument found in Studio Launcher");
                return default;
            }

            Debug.Log("Read Server Version");

            var readVersionInfoAsync = await _networkRepository.ReadVersionInfoAsync();

            // The StudioPatchInfo constructor compares local and server versions; any exception
            // there or in the request is logged and gives the default value.
            return new StudioPatchInfo(localVersion, readVersionInfoAsync);
        }
        catch (Exception e) {
            Debug.LogException(e);
            return default;
        }
    }

    async UniTask PromptForUpdate(StudioPatchInfo info, CancellationToken cancellationToken)
    {
        try
        {
            var updateToVersionString = "";
            // The version shown to the user is the last entry of the server's patch list.
            if (info.HasRequiredUpdates || info.HasUpdates)
            {
                var list = info.ServerVersion.patchVersionList;
                updateToVersionString = list[list.Count - 1].ToString();
            }
            
            // Required update: the only choices are updating or exiting.
            if (info.HasRequiredUpdates)
            {
                var updateCancelWindow = UpdateCancelWindow.Instantiate("Studio " + updateToVersionString + " has been released and is required to run." + "\r\n" + "Please update now to continue using the application.", "");
                updateCancelWindow.CancelText = "Exit";
                updateCancelWindow.UpdateNowText = k_VersionNotificationUpdateText;

                // The window answers through callbacks, so the method polls once per frame until
                // one fires; the cancellable yield ends the wait if the object is destroyed.
                var gotResponse = false;

                updateCancelWindow.onSubmit += () =>
                {
                    // gotResponse is set before the call, so the wait loop ends even though
                    // LaunchPatcherAndExit throws.
                    gotResponse = true;
                    LaunchPatcherAndExit();
                };

                updateCancelWindow.onCancel += () =>
                {
                    gotResponse = true;
                    Application.Quit();
                    // Quit is requested and an OperationCanceledException is thrown from the
                    // handler, the same way LaunchPatcherAndExit ends.
                    throw new OperationCanceledException();
                };

                while(!gotResponse)
                {
                    await UniTask.Yield(cancellationToken);
                }
            }
            else if (info.HasUpdates)
            {
                var message = "Studio " + updateToVersionString + " has been released." + "\r\n" + "Would you like to update now?";
                var gotResponse = false;
                var updateCancelWindow = UpdateCancelWindow.Instantiate(message, "");

                updateCancelWindow.onSubmit += () =>
                {
                    gotResponse = true;
                    LaunchPatcherAndExit();
                };

                updateCancelWindow.onCancel += () =>
                {
                    // Declining an optional update only ends the wait; startup continues.
                    gotResponse = true;
                };

                while(!gotResponse)
                {
                    await UniTask.Yield(cancellationToken);
                }
            }
            else
            {
                Debug.Log("No patches to update to.");
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through; any other error, such as an empty patch list making the
            // index -1, is logged and startup continues without updating.
            throw;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    void LaunchPatcherAndExit()
    {
        // Reports the local client version in the patch event, starts the external patcher, asks
        // the player to quit, and throws so every awaiting caller unwinds instead of continuing
        // startup.
        var serverVersion = _studioVersionInfoService.ClientVersionInfo;
        var message = "Patch: " + serverVersion.version.ToString().Trim();
        _studioAnalyticsService.ReportLaunch(message);
        StudioLauncherLib.LaunchPatcher();
        Application.Quit();
        throw new OperationCanceledException();
    }

    async UniTask CheckDataUpdatesAsync(CancellationToken cancellationToken)
    {
        // Offline skips every data update.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        await UniTask.Yield(cancellationToken);

        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(0, 100, "Checking new patches...");
        // Replace info is downloaded only when the check reports a newer one.
        var isNeedUpdate = await _replaceInfoUpdater.CheckNewUpdateAsync();

        if (isNeedUpdate)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ProgressBox.current.setProgressInfo(5, 100, "Updating replace info...");
            await _replaceInfoUpdater.DownloadAndApplyNewUpdateAsync(cancellationToken);
        }

        // Parts updates and the contest palette each run only when their feature flag is on.
        if (_featureFlags.GetFlag(OptionalFeature.CheckForBrickUpdates))
        {
            await CheckNewPartsUpdatesAsync(cancellationToken);
        }

        if (_featureFlags.GetFlag(OptionalFeature.CommunityContests))
        {
            await _contestPaletteUpdater.UpdateContestPaletteAsync(cancellationToken);
        }
    }

    async UniTask CheckNewPartsUpdatesAsync(CancellationToken cancellationToken)
    {
        await UniTask.Yield();
        Debug.Log("CheckNewPartsUpdate");
        var updateInfos = await _newPartsUpdater.PrepareDownloadNewUpdatesAsync();

        // An empty list means nothing new, so no progress, download or rebuild happens.
        if (updateInfos.Count > 0)
        {
            await UpdateNewsPartsAsync(updateInfos, cancellationToken);
        }
    }

    async UniTaskVoid StartStudioAsync()
    {
        await UniTask.Yield();

        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(10, 100, "Checking database...");

        // Outdated update folders still on disk are deleted here too; if any existed, listeners
        // are notified, the parts index is rebuilt and the LDraw indexes are regenerated before
        // the scene loads.
        var outdatedLocalUpdates = _newPartsUpdater.GetOutdatedLocalUpdates();
        if (outdatedLocalUpdates.Count != 0)
        {
            ProgressBox.current.setProgressInfo(95, 100, "Rebuilding database...");
            UniTask.Yield();
          
            foreach (var updatePath in outdatedLocalUpdates)
            {
                FileIOUtility.DeleteFolder(new DirectoryInfo(updatePath));
            }
            
            _signalBus.Fire<NewPartsDownloadedSignal>();
            await _newPartsUpdater.RebuildIndexAsync();
            LDrawPathLibrary.Instance.GenerateIndexForNewPartsFolder();
            LDrawPathLibrary.Instance.GenerateIndexForNewPartsFolder_LOD1();
        }

        if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette)) {
            // The progress box's setter is passed as the callback, so the brick update drives the
            // same box.
            await _officialBricksUpdater.UpdateBricksAsync(ProgressBox.current.setProgressInfo);
        }

        // With unavailable colours hidden, all meta info is loaded and awaited with progress
        // shown; otherwise loading starts without waiting and the scene loads alongside it.
        if (_preferences.BLStudioConfig.IsHideUnavailableColorInBuildingPalette)
        {
            await LoadAvailableBricksInfoAsync();
        }
        else
        {
            _brickMetaInfoManager.LoadAllMetaInfoAsync().Forget();
        }
        
        LoadScene_BuildModeAsync().Forget();
    }

    async UniTask UpdateNewsPartsAsync(List<PartsUpdateInfo> newPartsUpdateInfos, CancellationToken cancellationToken)
    {
        await UniTask.Yield(cancellationToken);
        Debug.Log("Download New Parts");
        ProgressBox.Instance(false, true, 13);
        ProgressBox.current.setProgressInfo(0, 100, "New parts database is available...");
        await UniTask.Yield(cancellationToken);

        // Outdated update folders are cleared before downloading.
        var outdatedLocalUpdates = _newPartsUpdater.GetOutdatedLocalUpdates();
        foreach (var updatePath in outdatedLocalUpdates)
        {
            FileIOUtility.DeleteFolder(new DirectoryInfo(updatePath));
        }

        var updateFailed = false;
        // Items are downloaded one at a time so progress advances per item: with three items the
        // bar shows 30, 60 and 90. A failed item sets updateFailed, but the remaining items are
        // still tried.
        foreach (var item in newPartsUpdateInfos)
        {
            ProgressBox.current.setProgressInfo(
                Mathf.RoundToInt(((1f * newPartsUpdateInfos.IndexOf(item)) + 1f) / newPartsUpdateInfos.Count * 90f), 
                100, 
                "Downloading new parts updates..." );
            await UniTask.Yield(cancellationToken);
            var updateList = new List<PartsUpdateInfo> {
                item
            };

            if (!await _newPartsUpdater.DownloadNewUpdatesAsync(new List<PartsUpdateInfo>(updateList)))
            {
                updateFailed = true;
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Listeners hear about new parts even if a download failed; the failure path below fires
        // again after clearing.
        _signalBus.Fire<NewPartsDownloadedSignal>();

        if (!updateFailed)
        {
            ProgressBox.current.setProgressInfo(95, 100, "Rebuilding database...");
            await UniTask.Yield(cancellationToken);

            // The index is rebuilt and part ids and version info reloaded only after every
            // download succeeded; an exception here switches to the failure path.
            try
            {
                await _newPartsUpdater.RebuildIndexAsync();
                _partIdInfoManager.LoadNewPartsUpdates();
                _studioVersionInfoService.ReloadVersionInfo();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                updateFailed = true;
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        if (updateFailed)
        {
            // Failure path: all cached updates are discarded, listeners are notified again and the
            // index is rebuilt without them, so a partial download is not kept.
            _newPartsUpdater.RemoveAllCachedUpdates();
            _signalBus.Fire<NewPartsDownloadedSignal>();
            await _newPartsUpdater.RebuildIndexAsync();
            cancellationToken.ThrowIfCancellationRequested();
        }

        // Runs on both paths so the LDraw indexes match whatever new-parts folder remains.
        LDrawPathLibrary.Instance.GenerateIndexForNewPartsFolder();
        LDrawPathLibrary.Instance.GenerateIndexForNewPartsFolder_LOD1();
    }

    async UniTask LoadAvailableBricksInfoAsync()
    {
        await UniTask.Yield();
        // The progress object is read before loading starts, and its current values are copied
        // into the box each frame.
        var progressData = _brickMetaInfoManager.LoadAllMetaInfoProgressData;
        var loadAllMetaInfoTask = _brickMetaInfoManager.LoadAllMetaInfoAsync();
        ProgressBox.current.setProgressInfo(0, progressData.Total, progressData.Text);

        // The loop ends once the task leaves Pending, whether it succeeded, failed or was
        // cancelled.
        while (loadAllMetaInfoTask.Status == UniTaskStatus.Pending)
        {
            ProgressBox.current.setProgressInfo(progressData.ProgressValue, progressData.Total, progressData.Text);
            await UniTask.NextFrame();
        }
    }

    async UniTaskVoid LoadScene_BuildModeAsync()
    {
        await UniTask.Yield();
        ProgressBox.current.setProgressInfo(99, 100, "Loading database...");

        // Each physics database service is initialised, then part revision info, before the scene
        // switch.
        foreach (var databaseService in _physicsDatabaseServices)
        {
            databaseService.Initialize();
        }

        _studioPartRevisionInfoService.Initialize();
        ProgressBox.current.setProgressInfo(99, 100, "Loading build scene...");
        // Yields once more so the last progress text can be drawn before build index 1 loads.
        await UniTask.Yield();
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Compares the local version with the server's; default(StudioPatchInfo) has both flags false
    /// and null versions, which callers treat as no update.
    /// </summary>
    private struct StudioPatchInfo
    {
        public VersionInfoForClient ClientVersion { get; }
        public VersionInfoForServer ServerVersion { get; }
        public bool HasRequiredUpdates { get; }
        public bool HasUpdates { get; }

        public StudioPatchInfo(VersionInfoForClient clientVersion, VersionInfoForServer serverVersion)
        {
            ClientVersion = clientVersion;
            ServerVersion = serverVersion;

            var newVersionDates = serverVersion.getNewVersionDates(clientVersion.version);
            // When the server rejects the local version, both flags equal whether newer versions
            // exist; when it accepts it, HasUpdates reflects newer versions and HasRequiredUpdates
            // comes from isHaveMandatory. A rejected version with two newer releases gives both
            // true, and with none gives both false.
            if (!serverVersion.isMyVersionIsValid(clientVersion.version))
            {
                HasRequiredUpdates = newVersionDates.Count != 0;
                HasUpdates = HasRequiredUpdates;
            }
            else
            {
                HasUpdates = newVersionDates.Count != 0;
                HasRequiredUpdates = serverVersion.isHaveMandatory(clientVersion.version);
            }
        }
    }
}
