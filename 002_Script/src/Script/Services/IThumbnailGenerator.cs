using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Thumbnails of LDraw parts, rendered once and then kept.
    /// </summary>
    public interface IThumbnailGenerator
    {
        /// <param name="ldCfgCodeOverride">The LDraw colour to show the part in</param>
        /// <param name="forcePadding">Leave a margin around the part even when it would fill the image</param>
        UniTask<Texture2D> GetOrGenerateThumbnail(string fileName, int ldCfgCodeOverride, CancellationToken cancellationToken,
            int width, int height, bool forcePadding);
    }
}
