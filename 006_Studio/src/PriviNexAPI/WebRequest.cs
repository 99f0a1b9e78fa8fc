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

        /// <summary>
        /// A GET request for the file at the address; add headers, then send it for a file.
        /// </summary>
        public static global::PriviNex.Studio.PriviNexAPI.FileRequest GetRequest(string url)
        {
            return new global::PriviNex.Studio.PriviNexAPI.FileRequest(url);
        }
    }
}
