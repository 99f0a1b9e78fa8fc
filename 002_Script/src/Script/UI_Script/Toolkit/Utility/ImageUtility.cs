/*
 * An extension method on the texture cache that loads a gallery model's picture, preferring the
 * thumbnail over the main image. It returns null when neither image has a URL, and throws
 * TaskCanceledException if the token was cancelled while downloading.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Utility
{
    public static class ImageUtility
    {
        public static async UniTask<Texture2D> FetchTextureForModel(this IWebCache<Texture2D> cache, GalleryModel model, CancellationToken token)
        {
            var image = model.MainThumbnail ?? model.MainImage;

            if (string.IsNullOrEmpty(image?.Url))
            {
                return null;
            }

            // Addresses without a scheme ("//host/...") are fetched over https.
            var url = image.Url.StartsWith("http") ? image.Url : $"https:{image.Url}";

            // The token is not passed to the cache, so the download always runs to the end and
            // cancellation is checked only afterwards.
            var texture = await cache.GetOrDownload(url);

            if (token.IsCancellationRequested)
            {
                throw new System.Threading.Tasks.TaskCanceledException();
            }

            return texture;
        }
    }
}
