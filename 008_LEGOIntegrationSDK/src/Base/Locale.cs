using UnityEngine;

namespace LEGO.IntegrationSDK.Base
{
    /// <summary>
    /// One supported locale, built from a setup string such as "en_us": its language, region, the
    /// SiteCore form used in web addresses ("en-us"), a display string and the region flag.
    /// </summary>
    public class Locale
    {
        public Locale(string locale, string displayString, Sprite flag)
        {
            FullLocale = locale;
            DisplayString = displayString;
            Flag = flag;
            var parts = locale.Replace('-', '_').Split('_');
            Language = parts[0].ToLowerInvariant();
            Region = parts[parts.Length - 1].ToUpperInvariant();
        }

        public string FullLocale { get; private set; }

        public string Language { get; private set; }

        public string Region { get; private set; }

        public string DisplayString { get; private set; }

        public Sprite Flag { get; private set; }

        public string SiteCoreLocale => FullLocale.Replace('_', '-').ToLowerInvariant();
    }
}
