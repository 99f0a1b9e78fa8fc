namespace Studio.PriviNexAPI
{
    public static class WebRequest
    {
        /// <summary>
        /// The folder where downloads are cached before they are moved into place.
        /// </summary>
        private static string s_TemporaryCachePath;

        public static void OverrideTemporaryCachePath(string path)
        {
            s_TemporaryCachePath = path;
        }
    }
}
