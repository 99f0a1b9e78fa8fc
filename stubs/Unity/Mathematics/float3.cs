// Stand-in for Unity.Mathematics.float3: three floats laid out like the engine's Vector3.
using System.Runtime.InteropServices;

namespace Unity.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(UnityEngine.Vector3 v)
        {
            return new float3(v.x, v.y, v.z);
        }

        public static implicit operator UnityEngine.Vector3(float3 v)
        {
            return new UnityEngine.Vector3(v.x, v.y, v.z);
        }
    }
}
