/*
 * Opens a URL through Unity's Application.OpenURL, which passes it to the platform.
 */
using UnityEngine;

namespace SmartWebBrowser
{
    public class WebBrowser
    {
        public static void Open(string url)
        {
            Application.OpenURL(url);
        }

        public static void DismissNativeView()
        {
        }
    }
}
