using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pictures of parts rendered for the instruction pages, kept until the part changes. Nothing
/// is rendered, so the cache stays empty.
/// </summary>
public static class RenderTextureGenerator
{
    private static readonly Dictionary<LDrawPart, Texture2D> s_textureCache = new Dictionary<LDrawPart, Texture2D>();

    /// <summary>
    /// Forgets the part's picture, so the next page that shows it renders it again.
    /// </summary>
    public static void ClearTextureCache(LDrawPart part)
    {
        s_textureCache.Remove(part);
    }
}
