// Stand-in for RestSharp.Contrib.HttpEncoder (from the RestSharp library's older releases): only HtmlDecode,
// done by System.Net.WebUtility.
namespace RestSharp.Contrib
{
    public static class HttpEncoder
    {
        public static string HtmlDecode(string s) => System.Net.WebUtility.HtmlDecode(s);
    }
}
