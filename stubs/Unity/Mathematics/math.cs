// Stand-in for Unity.Mathematics.math: the few functions the program calls.
namespace Unity.Mathematics
{
    public static class math
    {
        public static float distance(float2 a, float2 b)
        {
            var d = a - b;
            return (float)System.Math.Sqrt(d.x * d.x + d.y * d.y);
        }

        public static int max(int a, int b) => a > b ? a : b;

        public static float ceil(float x) => (float)System.Math.Ceiling(x);
    }
}
