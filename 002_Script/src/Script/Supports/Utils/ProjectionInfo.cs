using Unity.Mathematics;
using UnityEngine;

namespace Script.Supports.Utils
{
    /// <summary>
    /// A camera's view-projection and pixel rect: projects world points to pixels (x, y), depth (z)
    /// and the clip-space w.
    /// </summary>
    public readonly struct ProjectionInfo
    {
        private readonly Matrix4x4 _viewProjection;

        public ProjectionInfo(Matrix4x4 viewProjection, Rect pixelRect)
        {
            _viewProjection = viewProjection;
            PixelRect = pixelRect;
        }

        public Rect PixelRect { get; }

        public float4 Project(float3 worldPos)
        {
            var clip = _viewProjection * new Vector4(worldPos.x, worldPos.y, worldPos.z, 1f);
            return new float4(PixelRect.x + (clip.x / clip.w * 0.5f + 0.5f) * PixelRect.width,
                PixelRect.y + (clip.y / clip.w * 0.5f + 0.5f) * PixelRect.height, clip.z / clip.w, clip.w);
        }
    }
}
