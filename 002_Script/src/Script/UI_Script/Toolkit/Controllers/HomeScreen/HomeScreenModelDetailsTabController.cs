/*
 * Shows one gallery model on a details tab and lets the user like it or import it.
 * LoadModelDetailsAsync records the model, cancels the previous load and fills the basic data at
 * once. It then fetches the details to fill in counts, image slides and the description, and
 * finally records a view. Avatar and image downloads run fire-and-forget through the texture
 * cache, and each checks the load's token before writing, so results from an earlier model are
 * dropped. Liking goes through GalleryModelLikeStatusUpdater with this controller as the target.
 * Importing reuses or downloads a cached .io file and opens it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using RestSharp.Contrib;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenModelDetailsTabController : IHomeScreenModelDetailsTabController, ITabListener, ICanToggleLikeStatus
    {
        /// <summary>
        /// Filled with the model name for the loading overlay shown during a download.
        /// </summary>
        private const string k_LoadingTextTemplate = "Importing {0}...";

        private readonly SignalBus _signalBus;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        /// <summary>
        /// The "model" subfolder of the cached gallery data. Imports are stored as
        /// &lt;dir&gt;/&lt;id&gt;/&lt;id&gt;.io.
        /// </summary>
        private readonly string _cacheDirectory;
        private readonly ILoadingOverlayView.Factory _loadingOverlayFactory;

        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenModelDetailsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        /// <summary>
        /// Null means the view shows the model's own liked flag; a value overrides only what is
        /// displayed.
        /// </summary>
        private bool? _overrideDisplayAsLiked;
        /// <summary>
        /// One source per LoadModelDetailsAsync call. Deactivate cancels it, disposes it and sets
        /// it to null.
        /// </summary>
        private CancellationTokenSource _currentLoadCancellationToken;

        private readonly GalleryModelLikeStatusUpdater _likeStatusUpdater;

        /// <summary>
        /// A one-element array holding this controller, built once and passed to the like updater
        /// on login changes.
        /// </summary>
        private readonly ICanToggleLikeStatus[] _updateLikeStatusArray;

        public GalleryModel ModelInfo { get; private set; }

        /// <summary>
        /// The setter re-renders only when the value actually changes.
        /// </summary>
        public bool? OverrideDisplayAsLiked
        {
            get => _overrideDisplayAsLiked;
            set
            {
                if (_overrideDisplayAsLiked == value)
                    return;

                _overrideDisplayAsLiked = value;
                UpdateViewFromOverriddenLikeStatus();
            }
        }

        public HomeScreenModelDetailsTabController(SignalBus signalBus, IGalleryModelService galleryModelService,
            IBffAccessTokenService tokenService, IPriviNexLoginDialogService loginDialogService,
            IStudioAnalyticsService studioAnalyticsService, CachedGalleryDataDirectory cacheDirectory,
            ILoadingOverlayView.Factory loadingOverlayFactory,
            IHomeScreenController homeScreenController, IHomeScreenModelDetailsTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache)
        {
            _signalBus = signalBus;
            _galleryModelService = galleryModelService;
            _tokenService = tokenService;
            _loginDialogService = loginDialogService;
            _studioAnalyticsService = studioAnalyticsService;
            _cacheDirectory = Path.Combine(cacheDirectory.Path, "model");
            _loadingOverlayFactory = loadingOverlayFactory;

            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;

            _updateLikeStatusArray = new ICanToggleLikeStatus[] { this };
            _likeStatusUpdater = new GalleryModelLikeStatusUpdater(tokenService, loginDialogService, galleryModelService);
            _viewComponent.LikeButtonPressed += HandleViewComponentLikeButtonPressed;
            _viewComponent.ImportButtonPressed += HandleViewComponentImportButtonPressed;
        }

        /// <summary>
        /// Keeps its own source in cts, so the checks in this call still apply to this load even
        /// after a newer load replaces the field. A cancelled load throws TaskCanceledException. If
        /// the details come back null, the error is logged and no view is recorded.
        /// </summary>
        public async UniTask LoadModelDetailsAsync(GalleryModel model, bool registerView)
        {
            ModelInfo = model;

            _currentLoadCancellationToken?.Cancel();
            _currentLoadCancellationToken?.Dispose();
            var cts = _currentLoadCancellationToken = new CancellationTokenSource();

            PopulateBasicData(model);

            // The avatar is downloaded only when the creator has no avatar texture yet.
            if (!model.Creator.Avatar)
            {
                var avatarURL = model.Creator.AvatarUrl;
                UpdateAvatarAsync(avatarURL, cts).Forget();
            }

            var detail = await _galleryModelService.GetModelDetailsAsync(model.ModelId, cts.Token);
            if (cts.IsCancellationRequested)
                throw new TaskCanceledException();

            if (detail == null)
            {
                Debug.LogError($"Failed to load model details for {model.ModelId}.");
                return;
            }

            UpdateBasicDataFromDetails(detail);
            PopulateImageSlides(detail, cts.Token);
            PopulateDescription(detail, cts.Token);

            await _galleryModelService.ViewGalleryModelAsync(model.ModelId, cts.Token);
        }

        /// <summary>
        /// PublishDate falls back to CreationDate. Resetting the slideshow to empty, with slide -1,
        /// stops the previous model's images from showing while details load.
        /// </summary>
        private void PopulateBasicData(GalleryModel model)
        {
            IHomeScreenModelDetailsTabViewComponent.InitializationData data;
            data = new IHomeScreenModelDetailsTabViewComponent.InitializationData
            {
                ModelName = model.ModelName,
                ModelID = model.ModelId,
                Creator = new IHomeScreenView.AccountInfo
                {
                    Username = model.Creator.Username,
                    Avatar = model.Creator.Avatar
                },
                PublishDate = model.PublishDate ?? model.CreationDate,
                ViewCount = model.ViewCount,
                DownloadCount = model.DownloadCount,
                LikeCount = model.LikeCount,
                IsLikedByMe = model.IsModelLiked,

                IsDownloadable = model.IsDownloadable,
                IsPublished = model.IsPublished
            };

            _viewComponent.Data = data;
            _viewComponent.IsMyCreation = IsModelOwnedByLoggedInUser(model);
            _viewComponent.ModelImageSlideShow.Slides = Array.Empty<ImageSlideData>();
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = -1;
        }

        /// <summary>
        /// Reads the view data, modifies it and assigns it back, so the view gets the new counts
        /// through its Data setter.
        /// </summary>
        private void UpdateBasicDataFromDetails(GalleryModelDetails detail)
        {
            var data = _viewComponent.Data;
            data.PartCount = detail.PartCount;
            data.LotCount = detail.LotCount;
            data.ColorCount = detail.ColorCount;
            data.ContainsCustomParts = detail.HasCustomParts;
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Allocates one slot per image and selects slide 0, or -1 when there are none. For 3
        /// images, slots 0 to 2 fill in whatever order their downloads finish.
        /// </summary>
        private void PopulateImageSlides(GalleryModelDetails detail, CancellationToken cancellationToken)
        {
            _viewComponent.ModelImageSlideShow.Slides = new ImageSlideData[detail.Images.Count];
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = detail.Images.Count > 0 ? 0 : -1;
            for (var i = 0; i < detail.Images.Count; i++)
            {
                var url = detail.Images[i].Image.Url;
                LoadImage(url, i, cancellationToken).Forget();
            }
        }

        /// <summary>
        /// Appends content in order. An image item first adds a null placeholder, which
        /// LoadContentImage later fills using the item's index i. A video item becomes a link
        /// without a texture.
        /// </summary>
        private void PopulateDescription(GalleryModelDetails detail, CancellationToken cancellationToken)
        {
            _viewComponent.ModelDescription.Clear();
            for (var i = 0; i < detail.DescriptionContents.Count; i++)
            {
                var contentItem = detail.DescriptionContents[i];

                switch (contentItem.ContentType)
                {
                    case ContentItemType.MarkDownText:
                        // The stored text is HTML-encoded, so it is decoded before being added as
                        // HTML.
                        var html = HttpEncoder.HtmlDecode(contentItem.HTMLText);
                        _viewComponent.ModelDescription.AddHTML(html);
                        break;
                    case ContentItemType.Image:
                        var imageUrl = contentItem.MediaFile.Url;
                        _viewComponent.ModelDescription.AddImage(null);
                        LoadContentImage(i, imageUrl, cancellationToken).Forget();
                        break;
                    case ContentItemType.Video:
                        var externalLinkUrl = contentItem.ExternalLinkUrl;
                        _viewComponent.ModelDescription.AddLink(externalLinkUrl, null);
                        break;
                }
            }
        }

        private async UniTask LoadContentImage(int index, string url, CancellationToken token)
        {
            var loadedTexture = await _textureCache.GetOrDownload(url);

            // Checked after the download so an image from a superseded load never reaches the
            // current description.
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            _viewComponent.ModelDescription.UpdateImage(index, loadedTexture);
        }

        private async UniTask UpdateAvatarAsync(string avatarURL, CancellationTokenSource cts)
        {
            var avatarTexture = await _textureCache.GetOrDownload(avatarURL);
            if (cts.IsCancellationRequested)
                throw new TaskCanceledException();

            // A failed avatar download leaves the existing avatar in place. Otherwise the creator
            // info is rebuilt, keeping the username.
            if (avatarTexture == null)
                return;

            var model = _viewComponent.Data;
            model.Creator = new IHomeScreenView.AccountInfo
                { Username = model.Creator.Username, Avatar = avatarTexture };
            _viewComponent.Data = model;
        }

        private async UniTask LoadImage(string url, int index, CancellationToken token)
        {
            var thumbnail = await _textureCache.GetOrDownload(url);
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            _viewComponent.ModelImageSlideShow.SetSlideData(index, new ImageSlideData { Texture = thumbnail });
        }

        public void Activate()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            // Also stops the fire-and-forget downloads from writing to the view, since they check
            // this token.
            _currentLoadCancellationToken?.Cancel();
            _currentLoadCancellationToken?.Dispose();
            _currentLoadCancellationToken = null;
        }

        /// <summary>
        /// Clears the field directly rather than through the property, to skip the extra re-render.
        /// It then shows ModelInfo's like count and flag.
        /// </summary>
        public void UpdateViewFromModelLikeStatus()
        {
            _overrideDisplayAsLiked = null;

            var model = _viewComponent.Data;
            model.LikeCount = ModelInfo.LikeCount;
            model.IsLikedByMe = ModelInfo.IsModelLiked;
            _viewComponent.Data = model;
        }

        public void UpdateViewFromOverriddenLikeStatus()
        {
            var model = _viewComponent.Data;
            // Changes only the liked flag; the like count shown stays as it is.
            model.IsLikedByMe = _overrideDisplayAsLiked ?? ModelInfo.IsModelLiked;
            _viewComponent.Data = model;
        }

        /// <summary>
        /// Ownership is recomputed for the new user. An unpublished model that is not theirs sends
        /// the screen back to the last main tab. Otherwise the like status is reloaded.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            var isMine = IsModelOwnedByLoggedInUser(ModelInfo);
            _viewComponent.IsMyCreation = isMine;
            if (!isMine && !ModelInfo.IsPublished)
            {
                _homeScreenController.GoToLastMainTab();
                return;
            }

            _likeStatusUpdater.UpdateModelsLikedStatus(_updateLikeStatusArray, _currentLoadCancellationToken.Token);
        }

        private void HandleViewComponentLikeButtonPressed()
        {
            _likeStatusUpdater.ToggleModelLikeAsync(this, _currentLoadCancellationToken.Token).Forget();
        }

        private void HandleViewComponentImportButtonPressed()
        {
            // The import runs only through DoLoggedInAction, with the model current at the moment
            // the action runs.
            _loginDialogService.DoLoggedInAction(() => { ImportModel(ModelInfo).Forget(); }, null);
        }

        private UniTask<bool> ImportModel(GalleryModel model)
        {
            var modelID = model.ModelId;
            var modelName = model.ModelName;
            var isMine = IsModelOwnedByLoggedInUser(model);
            return ImportModel(modelID, modelName, isMine);
        }

        /// <summary>
        /// Returns true after opening the file. Cancellation is rethrown, and any other failure is
        /// logged and returns false.
        /// </summary>
        private async UniTask<bool> ImportModel(int modelId, string modelName, bool isMine)
        {
            var temporaryModelFilePath = modelName;
            // Invalid file-name characters are replaced: "a/b" splits into "a" and "b" and becomes
            // "a_b". The result is passed to OpenFile as the file name.
            temporaryModelFilePath = string.Join("_", temporaryModelFilePath.Split(Path.GetInvalidFileNameChars()));

            try
            {
                var pathToCachedIOFile = Path.Combine(_cacheDirectory, modelId.ToString(), $"{modelId}.io");
                // A previously downloaded file is reused without showing the overlay.
                if (!File.Exists(pathToCachedIOFile))
                {
                    var loadingOverlay = _loadingOverlayFactory.Create(string.Format(k_LoadingTextTemplate, modelName));
                    try
                    {
                        await _galleryModelService.DownloadModelAsync(modelId, pathToCachedIOFile,
                            _currentLoadCancellationToken.Token);
                    }
                    finally
                    {
                        // Closed in finally, so the overlay goes away even when the download fails
                        // or is cancelled.
                        loadingOverlay.Close();
                    }
                }

                _homeScreenController.OpenFile(pathToCachedIOFile, true, temporaryModelFilePath, false);
                _studioAnalyticsService.ReportFeatureUsage("InAppGallery", isMine ? "Import_Mine" : "Import");
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        private bool IsModelOwnedByLoggedInUser(GalleryModel model)
        {
            // Returns false when nobody is logged in. The null-conditional chain means a null
            // model or creator does not throw.
            return _tokenService.LoggedInUser != null && model?.Creator?.UserId == _tokenService.LoggedInUser.UserId;
        }
    }
}
