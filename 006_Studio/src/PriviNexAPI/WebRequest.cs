namespace Studio.PriviNexAPI
{
    public static class WebRequest
    {
        /// <summary>
        /// The folder where downloads are cached before they are moved into place.
        /// </summary>
        public static string TemporaryCachePath { get; private set; }

        public static void OverrideTemporaryCachePath(string path)
        {
            TemporaryCachePath = path;
        }
    }
}
