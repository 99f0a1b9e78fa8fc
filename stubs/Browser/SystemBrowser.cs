// Stand-in for the user's system browser (what Application.OpenURL opens) and for the machine's trust in the
// certificates of the stand-in servers on 127.0.0.1. The browser loads a page, keeps cookies, follows redirects
// and submits a page's self-posting form (as a provider's form_post answer does), retrying while the target
// listener is not up yet.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs.Browser
{
    public static class SystemBrowser
    {
        static HttpClient s_Client = NewClient();

        static HttpClient NewClient() => new HttpClient(new HttpClientHandler
        {
            CookieContainer = new CookieContainer(),
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || request.RequestUri.IsLoopback
        });

        /// <summary>Stand-in only: a fresh browser profile (no cookies, so no signed-in sessions).</summary>
        public static void ClearCookies() => s_Client = NewClient();

        /// <summary>Opens the URL in the background, as a browser window would.</summary>
        public static void Open(string url)
        {
            Task.Run(async () =>
            {
                try { await Visit(url); }
                catch (Exception e) { Console.Out.WriteLine("Browser: " + url + ": " + e.Message); }
            });
        }

        /// <summary>Loads the page and submits its self-posting form, if it has one.</summary>
        public static async Task Visit(string url)
        {
            var page = await s_Client.GetStringAsync(url);
            var form = Regex.Match(page, "<form[^>]*method=\"post\"[^>]*action=\"([^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!form.Success) return;
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match input in Regex.Matches(form.Groups[2].Value, "<input[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
                fields.Add(new KeyValuePair<string, string>(WebUtility.HtmlDecode(input.Groups[1].Value), WebUtility.HtmlDecode(input.Groups[2].Value)));
            var action = WebUtility.HtmlDecode(form.Groups[1].Value);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var response = await s_Client.PostAsync(action, new FormUrlEncodedContent(fields));
                    return;
                }
                catch (HttpRequestException) when (attempt < 50)
                {
                    await Task.Delay(200);
                }
            }
        }

        /// <summary>
        /// Trusts, for HttpWebRequest, the self-signed certificates of servers on this machine's loopback address
        /// (other hosts keep the normal checks).
        /// </summary>
        public static void TrustLoopbackCertificates()
        {
#pragma warning disable SYSLIB0014
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || (sender is HttpWebRequest request && request.RequestUri.IsLoopback);
#pragma warning restore SYSLIB0014
        }
    }
}
