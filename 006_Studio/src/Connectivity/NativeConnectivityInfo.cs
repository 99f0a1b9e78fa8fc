using Unity.Mathematics;

namespace Studio.Connectivity
{
    /// <summary>
    /// A connectivity in world space as a plain value: its start, its end and its length; the
    /// default value is not valid.
    /// </summary>
    public struct NativeConnectivityInfo
    {
        public NativeConnectivityInfo(float3 worldPos, float3 endWorldPos)
        {
            WorldPos = worldPos;
            EndWorldPos = endWorldPos;
            Length = ((UnityEngine.Vector3)endWorldPos - worldPos).magnitude;
            IsValid = true;
        }

        public float3 WorldPos { get; }

        public float3 EndWorldPos { get; }

        public float Length { get; }

        public bool IsValid { get; }
    }
}
