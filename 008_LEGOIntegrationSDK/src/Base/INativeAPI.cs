namespace LEGO.IntegrationSDK.Base
{
    /// <summary>
    /// Native platform hooks for locale information. Locale strings are culture strings.
    /// </summary>
    public interface INativeAPI
    {
        /// <summary>
        /// Returns the locale that is configured on the device as a culture string.
        /// </summary>
        /// <returns></returns>
        string GetDeviceLocale();

        /// <summary>
        /// Returns a display friendly string for the specified locale.
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        string GetDisplayStringForLocale(string locale);
    }
}
