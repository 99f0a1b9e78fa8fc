// Stand-in for UnityEngine.UIElements.Length: a size in pixels or percent.
namespace UnityEngine.UIElements
{
    public struct Length
    {
        public float value { get; set; }

        public LengthUnit unit { get; set; }

        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
        }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

        public static implicit operator Length(float value) => new Length(value);
    }
}
