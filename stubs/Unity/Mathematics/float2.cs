// Stand-in for Unity.Mathematics.float2: two floats, convertible to the engine's Vector2.
namespace Unity.Mathematics
{
    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static explicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);

        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
    }
}
