namespace Studio.UI
{
    public class ScrollSettings : IScrollSettings
    {
        /// <summary>
        /// The toolkit's own step for a wheel notch.
        /// </summary>
        public const float DefaultScrollSpeed = 18f;

        public float ScrollSpeed { get; set; } = DefaultScrollSpeed;
    }
}
