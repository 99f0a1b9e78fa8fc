/*
 * Keeps one Texture2D per URL in memory and runs at most one download per URL at a time.
 * GetOrDownload either returns a cached texture, joins a download already in progress through its
 * shared completion source, or starts DownloadAsync. DownloadAsync copies the response to a
 * temporary file on the thread pool, then decodes it on the main thread and caches the result. The
 * pending-download entry also serves as a still-wanted flag: removing it during a download makes
 * the result be dropped, and awaiting callers get null. Both dictionaries are touched only under
 * _sync, and the cache destroys its textures when they are removed, cleared or disposed.
 */
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Studio.Application.Services;
using Studio.Common.Client;
using Script.Supports.StudioPath;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;
using System.IO;

namespace Script.Services
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithInheritors)]
    public class WebTextureCache: IWebCache<Texture2D>, IDisposable
    {
        private readonly TemporaryCacheDirectory _temporaryCacheDirectory;
        private readonly IRequestClient _requestClient;
        private readonly IFileSystemService _fileSystemService;
        
        /// <summary>
        /// Guards both dictionaries; a failed download can reach RemovePending on a thread-pool
        /// thread.
        /// </summary>
        private readonly object _sync = new();
        private bool _isDisposed = false;
        private readonly Dictionary<string, Texture2D> _textures = new();
        /// <summary>
        /// Holds one completion source per URL still being fetched; every GetOrDownload caller for
        /// that URL awaits the same one.
        /// </summary>
        private readonly Dictionary<string, UniTaskCompletionSource<Texture2D>> _downloadingTextures = new();

        /// <summary>
        /// Cancelled by Dispose to stop every running download.
        /// </summary>
        private readonly CancellationTokenSource _disposalCancellationTokenSource = new();

        public WebTextureCache(TemporaryCacheDirectory temporaryCacheDirectory, IRequestClient requestClient, IFileSystemService fileSystemService)
        {
            _temporaryCacheDirectory = temporaryCacheDirectory;
            _requestClient = requestClient;
            _fileSystemService = fileSystemService;
        }

        public UniTask<Texture2D> GetOrDownload(String url)
        {
            CheckDisposed();

            lock (_sync)
            {
                if (_textures.TryGetValue(url, out var texture))
                    return UniTask.FromResult(texture);

                if (_downloadingTextures.TryGetValue(url, out var downloadingTextureTCS)) 
                    return downloadingTextureTCS.Task;
                
                // The entry is added before the lock is released, so a concurrent call for the
                // same URL joins this download. The download's own locked steps wait on the same
                // lock until then.
                downloadingTextureTCS = new UniTaskCompletionSource<Texture2D>();
                DownloadAsync(url, downloadingTextureTCS, _disposalCancellationTokenSource.Token).Forget();
                _downloadingTextures.Add(url, downloadingTextureTCS);
                
                return downloadingTextureTCS.Task;
            }
        }

        public bool TryGetFromCache(String url, out Texture2D item)
        {
            CheckDisposed();

            lock (_sync)
                return _textures.TryGetValue(url, out item);
        }

        private async UniTask DownloadAsync(string url, UniTaskCompletionSource<Texture2D> tcs, CancellationToken cancellationToken)
        {
            try
            {
                // Start network operations on thread pool
                await UniTask.SwitchToThreadPool();

                var filePath = Path.Combine(_temporaryCacheDirectory.Path, Mathf.Abs(url.GetHashCode()).ToString());
                bool success = await DownloadTextureToLocalFile(url, filePath, cancellationToken);

                // Switch back to main thread for texture creation
                await UniTask.SwitchToMainThread(default);

                // Process the downloaded file (cache hit if successful)
                Texture2D texture = await ProcessDownloadResult(url, success, filePath, cancellationToken);
                
                // On every outcome the pending entry is removed before the source completes, and
                // only if it is still this source. A newer download for the same URL, started
                // after RemoveFromCache, therefore keeps its entry.
                RemovePending(url, tcs);
                tcs.TrySetResult(texture);
            }
            catch (OperationCanceledException)
            {
                RemovePending(url, tcs);
                // Cancellation, including a transfer aborted mid-copy, cancels the awaiting
                // callers instead of handing them null.
                tcs.TrySetCanceled(default);
            }
            catch (Exception ex)
            {
                RemovePending(url, tcs);
                tcs.TrySetException(ex);
            }
        }

        private void RemovePending(string url, UniTaskCompletionSource<Texture2D> tcs)
        {
            lock (_sync)
            {
                if (_downloadingTextures.TryGetValue(url, out var pending) && pending == tcs)
                    _downloadingTextures.Remove(url);
            }
        }

        /// <summary>
        /// Returns false for a non-200 status or an unexpected error, which is logged. Cancellation
        /// is rethrown instead, so DownloadAsync can tell a cancelled request from a failed one.
        /// </summary>
        private async UniTask<bool> DownloadTextureToLocalFile(string url, string filePath, CancellationToken cancellationToken)
        {
            var request = _requestClient.CreateRequest(HttpMethod.Get, url);
            request.Timeout = 30; // 30 seconds timeout
            bool success;
            
            try
            {
                var response = await request.SendAsync(cancellationToken);
                success = (int)response.StatusCode == 200;

                if (!success)
                {
                    Debug.LogError($"Failed image download: {request.Url}\nServer Response:{response.ReasonPhrase}");
                    return false;
                }

                // The await using declarations close both streams before the method returns, so
                // the file is complete when ProcessDownloadResult reads it.
                await using var fileStream = _fileSystemService.CreateFile(filePath);
                await using var responseStream = await response.ReadContentAsStreamAsync(cancellationToken);
        
                // Use CopyToAsync with cancellation token support (.NET Standard 2.1 supports this)
                await responseStream.CopyToAsync(fileStream, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw; // Re-throw cancellation exceptions
            }
            catch (IOException ioEx) when (ioEx.Message.Contains("Operation aborted"))
            {
                // An aborted transfer is treated as cancellation
                throw new OperationCanceledException($"Download was canceled during data transfer", ioEx);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                success = false;
            }

            return success;
        }
        
        /// <summary>
        /// Runs on the main thread. It returns null, without caching, when the download failed, the
        /// URL left the pending set, or the image cannot be decoded.
        /// </summary>
        private async UniTask<Texture2D> ProcessDownloadResult(string url, bool success, string filePath, CancellationToken cancellationToken)
        {
            lock (_sync)
            {
                // A missing entry means RemoveFromCache(url) ran during the download, so the
                // result is discarded and the temporary file deleted.
                if (!success || !_downloadingTextures.ContainsKey(url))
                {
                    _downloadingTextures.Remove(url);
                    _fileSystemService.DeleteFile(filePath);
                    return null;
                }
            }

            // The type comes only from the URL path's extension, lowercased, so a path ending in
            // "photo.JPG" followed by a query string still gives ".jpg".
            var imageType = Path.GetExtension(new Uri(url).LocalPath).ToLower();
            var imageData = _fileSystemService.ReadAllBytes(filePath);
            _fileSystemService.DeleteFile(filePath);
            
            Texture2D texture2D;
            
            if (imageType == ".gif")
            {
                Texture2D tex = null;
                await UniGif.GetTextureListCoroutine(imageData,
                    delegate(List<UniGif.GifTexture> gifTextureList, int loopCount, int width, int height)
                    {
                        // Only the first GIF frame is kept; the other frames' textures are
                        // destroyed right away.
                        tex = gifTextureList[0].m_texture2d;
                        for (var i = 1; i < gifTextureList.Count; i++)
                            Object.DestroyImmediate(gifTextureList[i].m_texture2d);
                    }, FilterMode.Bilinear, TextureWrapMode.Clamp, false);

                if (!tex)
                {
                    Debug.LogError($"Error loading gif file {url}.");
                    return null;
                }

                texture2D = tex;
            }
            else if (imageType == ".png" || imageType == ".jpg" || imageType == ".jpeg")
            {
                // The 1x1 size is a placeholder; LoadImage replaces the size and format with those
                // of the decoded image.
                texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);

                if (!texture2D.LoadImage(imageData))
                {
                    Object.DestroyImmediate(texture2D);
                    return null;
                }
            }
            else
            {
                Debug.LogError($"Unsupported file extension {imageType}.");
                return null;
            }

            // The entry is checked again because the GIF decode awaits, which lets
            // RemoveFromCache(url) run in between. The texture is cached only if the entry
            // survived.
            lock (_sync)
            {
                var found = _downloadingTextures.ContainsKey(url);
                _downloadingTextures.Remove(url);
                if (!found) return null;
                _textures.Add(url, texture2D);
            }

            return texture2D;
        }
        
        /// <summary>
        /// Finds the URL by a linear scan over cached values, then removes and destroys the
        /// texture. Returns false if the texture is not cached.
        /// </summary>
        public bool RemoveFromCache(Texture2D item)
        {
            CheckDisposed();

            lock (_sync)
            {
                string key = null;
                foreach (var kvp in _textures)
                    if (kvp.Value == item)
                    {
                        key = kvp.Key;
                        break;
                    }
                
                if (key == null)
                    return false;

                _textures.Remove(key);
                Object.DestroyImmediate(item);
                return true;
            }
        }

        /// <summary>
        /// A cached texture is destroyed. Otherwise a pending entry is removed, which makes that
        /// download drop its result so its awaiting callers receive null.
        /// </summary>
        public bool RemoveFromCache(string url)
        {            
            CheckDisposed();

            lock (_sync)
            {
                if (_textures.Remove(url, out var tex))
                {
                    Object.DestroyImmediate(tex);
                    return true;
                }
                return _downloadingTextures.Remove(url);
            }
        }

        /// <summary>
        /// Downloads in progress keep running and still add their textures when they finish.
        /// </summary>
        public void ClearCache()
        {
            CheckDisposed();

            lock (_sync)
            {
                foreach(var kvp in _textures)
                    Object.DestroyImmediate(kvp.Value);
                _textures.Clear();
            }
        }

        
        /// <summary>
        /// Cancels downloads before destroying cached textures and sets the flag last. A second
        /// call throws ObjectDisposedException from CheckDisposed.
        /// </summary>
        public void Dispose()
        {
            CheckDisposed();

            _disposalCancellationTokenSource.Cancel();
            _disposalCancellationTokenSource.Dispose();
            ClearCache();
            _isDisposed = true;
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(
                    $"The {nameof(WebTextureCache)} has already been disposed.");
        }
    }
}
