// Stand-in for the UniGif library (GIF decoding for the engine). It reads only the GIF header and gives one
// blank frame of the image's size; a file that is no GIF gives no frames.
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D m_texture2d;
        public float m_delaySec;

        public GifTexture(Texture2D texture2d, float delaySec)
        {
            m_texture2d = texture2d;
            m_delaySec = delaySec;
        }
    }

    public static UniTask GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback,
        FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool outputDebugLog = false)
    {
        var frames = new List<GifTexture>();
        int width = 0, height = 0;
        if (bytes != null && bytes.Length >= 10 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
        {
            width = bytes[6] | bytes[7] << 8;
            height = bytes[8] | bytes[9] << 8;
            frames.Add(new GifTexture(new Texture2D(width, height) { wrapMode = wrapMode }, 0.1f));
        }

        callback?.Invoke(frames, 0, width, height);
        return UniTask.CompletedTask;
    }
}
