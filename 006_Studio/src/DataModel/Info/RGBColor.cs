namespace Studio.DataModel.Info
{
    /// <summary>
    /// A colour as red, green and blue from 0 to 1.
    /// </summary>
    public class RGBColor
    {
        public float r;

        public float g;

        public float b;

        public RGBColor(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }
}
