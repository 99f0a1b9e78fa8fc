// Stand-in for UnityEngine.UIElements.Scale: a scale factor per axis.
namespace UnityEngine.UIElements
{
    public struct Scale
    {
        public Scale(Vector2 scale)
        {
            value = new Vector3(scale.x, scale.y, 1f);
        }

        public Scale(Vector3 scale)
        {
            value = scale;
        }

        public Vector3 value { get; set; }

        public static Scale None() => new Scale(Vector3.one);
    }
}
