/*
 * Sends every backend call of the API classes and returns an APIResponse. A subclass supplies the
 * HTTP method, a relative path, an optional body and whether to authorize.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Sends a JSON request to the backend at the configuration's base address, with the access
    /// token once it is ready where the call needs one.
    /// </summary>
    public abstract class BFFApiClient
    {
        private readonly StudioBFFAPIConfigurationWithToken _configuration;

        protected BFFApiClient(StudioBFFAPIConfigurationWithToken configuration)
        {
            _configuration = configuration;
        }

        protected async UniTask<APIResponse<T>> SendAsync<T>(HttpMethod method, string path, object body, bool authorize,
            CancellationToken cancellationToken)
        {
            // Awaited first, so the AccessToken read below is the one preparation leaves.
            if (authorize)
                await _configuration.PrepareAuthorizationAsync();

            // TrimEnd leaves one slash at the join: a base of "x/" or "x" with the path "status"
            // both give "x/status".
            using var request = RequestClient.DefaultClient.CreateRequest(method, _configuration.BasePath.TrimEnd('/') + "/" + path);
            if (authorize)
                request.AddHeader("Authorization", "Bearer " + _configuration.AccessToken);
            // A null body sends no content; any other body goes out as UTF-8 JSON written by
            // Json.NET.
            if (body != null)
                request.SetBody(new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

            using var result = await request.SendAsync(cancellationToken);
            var text = await result.ReadContentAsStringAsync(cancellationToken);
            var statusCode = (int)result.StatusCode;

            // Only statuses 200 to 299 parse the body into T. Any other status returns default T
            // and the raw text instead of throwing.
            return statusCode >= 200 && statusCode < 300
                ? new APIResponse<T>(statusCode, JsonConvert.DeserializeObject<T>(text), null)
                : new APIResponse<T>(statusCode, default, text);
        }
    }
}
