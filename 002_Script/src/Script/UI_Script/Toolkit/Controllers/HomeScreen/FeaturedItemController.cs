/*
 * Backs one featured-item tile. It loads the item's media into a texture, pushes the label, button
 * text and that texture into whichever view is attached, and reacts to the view's image button.
 * UpdateImageOrVideo takes one of two paths: the image path reads the texture cache, and the video
 * path downloads the file to a temporary directory and plays it into a render texture. Both paths
 * end by storing the texture in _thumbnail and calling UpdateView, so a view attached before or
 * after loading shows the same state. Dispose releases the playing video, if one was created.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.FeaturedItems;
using Script.Services.VideoPlayback;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Studio.Common.Client;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class FeaturedItemController : IFeaturedItemController, IDisposable
    {
        /// <summary>
        /// Raised only when an item in Once display mode is pressed, after its Title has been
        /// recorded as dismissed.
        /// </summary>
        public event Action Dismissed;

        private IFeaturedItemViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IDismissedFeaturedItemPreferences _dismissedFeaturedItemPreferences;
        private readonly NPSSurveyConfig _npsSurveyConfig;
        private readonly IPlayingVideoFactory<RenderTexture> _videoToRenderTextureFactory;
        private readonly TemporaryCacheDirectory _temporaryCacheDirectory;
        private readonly IURLOpener _urlOpener;
        private readonly IRequestClient _requestClient;

        /// <summary>
        /// Set only by the video path; _thumbnail then points at its output, and Dispose releases
        /// it.
        /// </summary>
        private IPlayingVideo<RenderTexture> _playingVideo;
        /// <summary>
        /// Last loaded texture shown by the view; stays null until an image or video load succeeds.
        /// </summary>
        private Texture _thumbnail;

        public IFeaturedItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                // Assigning the same view again does nothing, which keeps the press handler from
                // being subscribed twice.
                if (_viewComponent == value)
                    return;

                // The old view is unsubscribed and its data reset, so a detached view no longer
                // shows or reacts to this item.
                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = default;
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    // Fills the new view at once with whatever media is already loaded, which may
                    // be none yet.
                    UpdateView();
                }
            }
        }

        public FeaturedItem ItemInfo { get; }

        /// <summary>
        /// Injection entry point; it only takes the survey config out of Preferences and forwards
        /// everything to the public constructor.
        /// </summary>
        [Inject]
        private FeaturedItemController(
            FeaturedItem itemInfo,
            IWebCache<Texture2D> textureCache,
            IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences,
            IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory,
            TemporaryCacheDirectory temporaryCacheDirectory,
            Preferences preferences,
            IURLOpener urlOpener,
            IRequestClient requestClient
        ) : this(itemInfo, textureCache, dismissedFeaturedItemPreferences, videoToRenderTextureFactory, temporaryCacheDirectory, preferences.NPSConfig, urlOpener, requestClient)
        {
        }

        public FeaturedItemController(
            FeaturedItem itemInfo,
            IWebCache<Texture2D> textureCache,
            IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences,
            IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory,
            TemporaryCacheDirectory temporaryCacheDirectory,
            NPSSurveyConfig npsSurveyConfig,
            IURLOpener urlOpener,
            IRequestClient requestClient
        )
        {
            ItemInfo = itemInfo;
            _textureCache = textureCache;
            _dismissedFeaturedItemPreferences = dismissedFeaturedItemPreferences;
            _videoToRenderTextureFactory = videoToRenderTextureFactory;
            _temporaryCacheDirectory = temporaryCacheDirectory;
            _npsSurveyConfig = npsSurveyConfig;
            _urlOpener = urlOpener;
            _requestClient = requestClient;
        }

        public async UniTask UpdateImageOrVideo(CancellationToken token)
        {
            // Media types other than Image and Video fall through, and nothing is loaded.
            switch (ItemInfo.MediaType)
            {
                case FeaturedItemMediaType.Image:
                    await UpdateImage(token);
                    break;

                case FeaturedItemMediaType.Video:
                    await UpdateVideo(token);
                    break;
            }
        }

        private async UniTask UpdateImage(CancellationToken token)
        {
            // Cancellation is checked only after the cache call finishes, so a cancelled call
            // still waits for the download, then throws instead of touching the view.
            var thumbnail = await _textureCache.GetOrDownload(ItemInfo.MediaUrl);

            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            // Uses Unity's implicit bool on objects: a null or destroyed texture leaves the
            // current thumbnail unchanged.
            if (!thumbnail)
                return;

            _thumbnail = thumbnail;
            UpdateView();
        }

        private async UniTask UpdateVideo(CancellationToken token)
        {
            // The playback settings need a positive width and height, so zero or negative
            // dimensions stop the load before any download.
            if (ItemInfo.MediaWidth <= 0 || ItemInfo.MediaHeight <= 0)
            {
                Debug.LogError("Video dimensions must be known before playing the video.");
                return;
            }

            using var request = _requestClient.CreateRequest(HttpMethod.Get, ItemInfo.MediaUrl);

            // The file is named after the URL's last path segment. For example, a URL ending in
            // /clips/intro.mp4 is saved as intro.mp4 in the temporary directory, and File.Create
            // overwrites an earlier file of that name.
            var filePath = Path.Combine(_temporaryCacheDirectory.Path, Path.GetFileName(ItemInfo.MediaUrl));

            try
            {
                using var response = await request.SendAsync(token);
                response.EnsureSuccessStatusCode();

                await using var fileStream = File.Create(filePath);
                await using var contentStream = await response.ReadContentAsStreamAsync(token);
                await contentStream.CopyToAsync(fileStream, token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown to the caller, while HTTP and other failures are logged
                // and end the load with no video.
                throw;
            }
            catch (HttpRequestException e)
            {
                Debug.LogError($"Failed to download video {request.Url}: {e.Message}");
                return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }

            // The player is given a file URI for the downloaded copy, not the remote URL.
            var filePathUri = new Uri(filePath).AbsoluteUri;

            _playingVideo = _videoToRenderTextureFactory.CreateFromURL(filePathUri, new VideoPlaybackSettings()
            {
                IsLooping = true,
                PlayOnAwake = true,
                Width = ItemInfo.MediaWidth,
                Height = ItemInfo.MediaHeight
            });

            // Cancellation is checked only once the player is ready; if it has fired, the video
            // stays in _playingVideo for Dispose to release.
            await _playingVideo.WaitUntilReady();

            token.ThrowIfCancellationRequested();

            // The video's output texture becomes the thumbnail, so the view shows the playing
            // video in place of a still image.
            _thumbnail = _playingVideo.Output;
            UpdateView();
        }

        private void HandleViewComponentImageButtonPressed()
        {
            // Default only opens the link; Once also stores the Title as dismissed and raises
            // Dismissed; any other mode throws.
            switch (ItemInfo.DisplayMode)
            {
                case FeaturedItemDisplayMode.Default:
                    _urlOpener.OpenURL(ItemInfo.LinkUrl);
                    break;

                case FeaturedItemDisplayMode.Once:
                    _urlOpener.OpenURL(ItemInfo.LinkUrl);
                    _dismissedFeaturedItemPreferences.Dismiss(ItemInfo.Title);
                    Dismissed?.Invoke();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateView()
        {
            if (_viewComponent == null)
                return;

            _viewComponent.Data = new IFeaturedItemViewComponent.InitializationData
            {
                Name = ItemInfo.LabelText,
                Thumbnail = _thumbnail,
                ButtonText = ItemInfo.ButtonText
            };
        }

        /// <summary>
        /// Only the video player is released here; image textures from the cache are left alone.
        /// </summary>
        public void Dispose()
        {
            _playingVideo?.Dispose();
        }
    }
}
