using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Thumbnails of LDraw parts, made once per part, colour and size and then kept. No part renderer is built yet,
    /// so a thumbnail is an empty image of the asked size; a part the library does not hold has none (null).
    /// </summary>
    public class ThumbnailGenerator : IThumbnailGenerator
    {
        private readonly LDrawPathLibrary _pathLibrary;
        private readonly Dictionary<(string, int, int, int, bool), Texture2D> _thumbnails = new Dictionary<(string, int, int, int, bool), Texture2D>();

        public ThumbnailGenerator(LDrawPathLibrary pathLibrary)
        {
            _pathLibrary = pathLibrary;
        }

        public UniTask<Texture2D> GetOrGenerateThumbnail(string fileName, int ldCfgCodeOverride, CancellationToken cancellationToken,
            int width, int height, bool forcePadding)
        {
            var key = (fileName, ldCfgCodeOverride, width, height, forcePadding);
            if (!_thumbnails.TryGetValue(key, out var thumbnail))
            {
                thumbnail = string.IsNullOrEmpty(fileName) || _pathLibrary.getPartPath(fileName) == null ? null : new Texture2D(width, height);
                _thumbnails[key] = thumbnail;
            }

            return UniTask.FromResult(thumbnail);
        }
    }
}
