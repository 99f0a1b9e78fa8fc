// Stand-in for Unity.Mathematics.int2: two ints.
namespace Unity.Mathematics
{
    public struct int2
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Explicit here; Unity.Mathematics converts an int2 to a float2 implicitly.
        /// </summary>
        public static explicit operator float2(int2 v) => new float2(v.x, v.y);
    }
}
