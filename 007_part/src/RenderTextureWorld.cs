using UnityEngine;

/// <summary>
/// The scene's off-screen world that draws one part into a texture (the recent-parts window's
/// thumbnails). No part renderer is built here, so the texture keeps what it holds. Current is set
/// while it is in the scene.
/// </summary>
public class RenderTextureWorld : MonoBehaviour
{
    public static RenderTextureWorld current;

    public void RenderGameWorldToRenderTexture(LDrawPart part, Camera camera, Texture2D target, bool isTransparent,
        Material material, bool isOutline, float zoom)
    {
    }

    private void Awake()
    {
        current = this;
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
