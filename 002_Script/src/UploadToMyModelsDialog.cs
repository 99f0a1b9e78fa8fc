/*
 * Uploads the currently loaded model to the user's gallery under a name the user types. Zenject
 * injects the services through Init. Awake records the instance in current, places it under the
 * overlay panel and raises the input-blocking shadow. Start prefills the name from the first
 * submodel and binds Upload, Cancel, Close and the name field's submit. OnUploadAsync streams the
 * file to the upload service, fires a success or failure signal and closes the dialog, then either
 * raises OnSuccessUpload or opens an error window whose dismissal raises OnFail; OnDestroy cancels
 * any pending upload, clears current and hides the shadow.
 */
using Services.GalleryModelUploader;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Signals;
using Studio.BFF.API;
using System;
using System.Threading;
using UnityEngine;
using Zenject;

public class UploadToMyModelsDialog : MonoBehaviour
{
    /// <summary>
    /// Points at the open dialog between Awake and OnDestroy, and is null otherwise.
    /// </summary>
    public static UploadToMyModelsDialog current;
    private IGalleryModelUploaderService _uploadService;
    private ILoadedFileService _loadedFileService;
    private BLStudio _blStudio;
    /// <summary>
    /// Belongs to the most recent upload. A newer upload replaces it, which lets the older call
    /// tell that it was superseded.
    /// </summary>
    private CancellationTokenSource _uploadCancellationTokenSource;

    [SerializeField]
    private UIButton _cancelButton;

    [SerializeField]
    private UIEventListener _eventListenerClose;

    [SerializeField]
    private UIInput _nameTextInput;

    private IShadowRoot _shadowRoot;
    private SignalBus _signalBus;
    private IURLOpener _urlOpener;

    [SerializeField]
    private UIDragObject _uidragObject;

    [SerializeField]
    private UIButton _uploadButton;

    [SerializeField]
    private UIWidget _widgetMain;

    public event Action OnCancel;

    public event Action OnFail;

    public event Action<string, string> OnSuccessUpload;

    /// <summary>
    /// Called by Zenject. The services must be in place before Awake, because BlockUIInput uses
    /// _shadowRoot there.
    /// </summary>
    [Inject]
    public void Init(IGalleryModelUploaderService uploadService, BLStudio blStudio, ILoadedFileService loadedFileService, SignalBus signalBus, IShadowRoot shadowRoot, IURLOpener urlOpener)
    {
        _uploadService = uploadService;
        _blStudio = blStudio;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _shadowRoot = shadowRoot;
        _urlOpener = urlOpener;
    }

    /// <summary>
    /// Fire-and-forget entry point for the button and the field's submit; errors are handled inside
    /// OnUploadAsync.
    /// </summary>
    private void HandleUpload()
    {
        OnUploadAsync().Forget();
    }

    private async UniTask OnUploadAsync()
    {
        string modelName = _nameTextInput.value;
        // An empty name shows the name error at once, without contacting the service, and leaves
        // the dialog open.
        if (string.IsNullOrEmpty(modelName))
        {
            HandleInvalidModelNameError();
            return;
        }

        // The new source is stored before the old one is cancelled. The older upload's
        // cancellation then sees a different current source and returns quietly. For example,
        // pressing Upload twice quickly cancels the first request, and only the second one reports
        // a result.
        var previousTokenSource = _uploadCancellationTokenSource;
        _uploadCancellationTokenSource = new CancellationTokenSource();
        var tokenSource = _uploadCancellationTokenSource;
        previousTokenSource?.Cancel();
        previousTokenSource?.Dispose();

        try
        {
            ProgressCircular.Show("Uploading...");

            // The stream is disposed asynchronously when the try block is left, whether the upload
            // succeeded or threw.
            await using var lDrawFileContent = _blStudio.GetStreamForLDrawFile(_loadedFileService.LoadedFile);
            var response = await _uploadService.UploadModelAsync(lDrawFileContent, modelName, _uploadCancellationTokenSource.Token);

            _signalBus.TryFire<UploadToMyModelsSucceededSignal>();
            // Destroy takes effect at the end of the frame, so the success event below still runs
            // on a live object.
            Destroy(gameObject);
            OnSuccessUpload?.Invoke(modelName, response.EditModelURL);
        }
        catch (Exception ex)
        {
            // An upload replaced by a newer one ends quietly.
            if (ex is OperationCanceledException && tokenSource != _uploadCancellationTokenSource)
            {
                return;
            }

            // Any other failure, including cancellation, fires the failed signal and closes the dialog
            // before the specific message is shown.
            _signalBus.TryFire<UploadToMyModelsFailedSignal>();
            Destroy(gameObject);
            // Each specific case shows its own message; all other exceptions are logged and get
            // the generic failure window.
            switch (ex)
            {
                case CustomException.MaxUploadSizeExceededException sizeException:
                    HandleModelExceedFileLimitError(sizeException);
                    break;

                case CustomException.UnverifiedEmailException:
                    HandleUnauthorizedEmailError();
                    break;

                case CustomException.InvalidNameException:
                    HandleInvalidModelNameError();
                    break;

                case CustomException.UnauthorizedAccessException:
                case StudioWebServiceException:
                case ApplicationException:
                default:
                    Debug.LogException(ex);
                    HandleFailedUploadError();
                    break;
            }
        }
        finally
        {
            ProgressCircular.Hide();
        }
    }

    /// <summary>
    /// OnFail fires only when the user closes the message, not when it opens. The three OkayWindow
    /// handlers share this pattern.
    /// </summary>
    private void HandleInvalidModelNameError()
    {
        var message = "There was an issue with the model name.  Please rename the model and try again.";
        var title = "Upload to My Studio";
        if (OkayWindow.Instantiate(message, title) is { } okMessage)
        {
            okMessage.OnSubmit += (_) => OnFail?.Invoke();
        }
    }

    private void HandleFailedUploadError()
    {
        var message = "Failed to upload this model to My Studio";
        var title = "Upload to My Studio";
        if (OkayWindow.Instantiate(message, title) is { } okMessage)
        {
            okMessage.OnSubmit += (_) => OnFail?.Invoke();
        }
    }

    private void HandleUnauthorizedEmailError()
    {
        string message = "Failed to upload model. Please verify your account email address.";
        var title = "Upload to My Studio";
        var submitText = "Go to verify";
        var cancelText = "Cancel";
        const string blockUrl = "https://brickshop.example/v2/confirm.page";

        // Both choices end in OnFail; confirming first opens the verification page through
        // _urlOpener.
        if (YesNoWindow.Instantiate(message, title, submitText, cancelText) is { } window)
        {
            window.OnSubmit += (isSuccess) =>
            {
                if (isSuccess)
                {
                    _urlOpener.OpenURL(blockUrl);
                }

                OnFail?.Invoke();
            };

            window.OnCancel += () => OnFail?.Invoke();
        }
    }

    private void HandleModelExceedFileLimitError(CustomException.MaxUploadSizeExceededException exception)
    {
        // The limit is shown in megabytes when known; for example, 52428800 bytes becomes 50 MB.
        string content = exception.MaxSizeBytes == null
            ? "Sorry, we could not upload the file as the design exceeds the file size limit. Please reduce the file size and try again"
            : $"Sorry, we could not upload the file as the design exceeds the file size limit ({exception.MaxSizeBytes.Value / 1024 / 1024} MB). Please reduce the file size and try again";

        var title = "Upload to My Studio";
        if (OkayWindow.Instantiate(content, title) is { } okMessage)
        {
            okMessage.OnSubmit += (_) => OnFail?.Invoke();
        }
    }

    /// <summary>
    /// Raises OnCancel before closing; OnDestroy then cancels any running upload.
    /// </summary>
    private void HandleCancel()
    {
        OnCancel?.Invoke();
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        _uploadCancellationTokenSource?.Cancel();
        _uploadCancellationTokenSource?.Dispose();

        current = null;
        _shadowRoot.Hide();
    }

    private void InitParent()
    {
        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            transform.SetParent(gameObjectForOverlay.transform);
        }

        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        BlockUIInput(gameObjectForOverlay);
    }

    private void InitComponents()
    {
        _uidragObject.restrictWithinPanel = true;
        _uidragObject.contentRect = _widgetMain;
        _uidragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        // Requires the loaded file to have at least one submodel.
        _nameTextInput.value = _loadedFileService.LoadedFile.SubModels[0].ModelName;
    }

    private void InitEventHandler()
    {
        EventDelegate.Add(_uploadButton.onClick, new EventDelegate.Callback(HandleUpload));
        EventDelegate.Add(_cancelButton.onClick, new EventDelegate.Callback(HandleCancel));
        EventDelegate.Add(_nameTextInput.onSubmit, new EventDelegate.Callback(HandleUpload));
        // The title-bar Close behaves exactly like Cancel.
        _eventListenerClose.onClick += (_) => HandleCancel();
    }

    private void Awake()
    {
        current = this;
        InitParent();
    }

    private void Start()
    {
        InitComponents();
        InitEventHandler();
    }

    /// <summary>
    /// Places the shadow one step below the dialog in combined depth. For example, a widget depth
    /// of 10 under an overlay panel of depth 5 gives 14. Without an overlay panel, only the widget
    /// depth is used.
    /// </summary>
    private void BlockUIInput(GameObject gameObjectForOverlay)
    {
        int depthForOverlay = 0;
        if (gameObjectForOverlay != null)
        {
            depthForOverlay = gameObjectForOverlay.GetComponent<UIPanel>().depth;
        }

        var depth = _widgetMain.depth + depthForOverlay - 1;
        _shadowRoot.Show(depth, tag, true);
    }
}
