using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Studio.Common.Client;

/// <summary>
/// The older online API: its requests go to BaseURL through the default request client, whose host resolvers
/// (the redirect file that ExternalEndPointsMapService reads) send them to the backend. Every answer is
/// { "udtServer": the server's clock in milliseconds since 1970, "data": ... }.
/// </summary>
public class PriviNexAPIClient
{
    public const string BaseURL = "https://api.privinex.example/";

    private static PriviNexAPIClient s_Instance;

    public static PriviNexAPIClient Instance => s_Instance ??= new PriviNexAPIClient();

    /// <summary>
    /// The server's clock at the last answer, in milliseconds since 1970 (UTC).
    /// </summary>
    public long ServerCurrentTick { get; private set; }

    /// <summary>
    /// Whether the service is up (false during a maintenance); throws when the server is not reached.
    /// </summary>
    public bool IsOnLine()
    {
        return (bool)Send(HttpMethod.Get, "status")["bOnline"];
    }

    public string GetNPSSurveyURL()
    {
        return (string)Send(HttpMethod.Get, "nps-survey")["strURL"];
    }

    /// <summary>
    /// The data of the answer to a request for BaseURL + path; throws HttpRequestException unless the status is 2xx.
    /// </summary>
    public JToken Send(HttpMethod method, string path)
    {
        using var request = RequestClient.DefaultClient.CreateRequest(method, BaseURL + path);
        using var result = request.SendSync();
        result.EnsureSuccessStatusCode();
        var answer = JObject.Parse(result.ReadContentAsStringSync());
        ServerCurrentTick = (long)answer["udtServer"];
        return answer["data"];
    }

    /// <summary>
    /// The bytes at the address; one without a scheme ("//host/...") is fetched over https.
    /// </summary>
    public byte[] DownloadData(string url)
    {
        // Read on the thread pool, so a call from the loop thread waits without needing the loop.
        return Task.Run(async () =>
        {
            using var request = RequestClient.DefaultClient.CreateRequest(HttpMethod.Get, url.StartsWith("//") ? "https:" + url : url);
            using var result = await request.SendAsync();
            result.EnsureSuccessStatusCode();
            using var stream = await result.ReadContentAsStreamAsync();
            var bytes = new System.IO.MemoryStream();
            await stream.CopyToAsync(bytes);
            return bytes.ToArray();
        }).GetAwaiter().GetResult();
    }
}
