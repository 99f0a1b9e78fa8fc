using Cysharp.Threading.Tasks;

namespace Studio.BFF.API
{
    /// <summary>
    /// Settings the backend clients read before each request.
    /// </summary>
    public interface IStudioBFFAPIConfiguration
    {
        string AccessToken { get; }

        /// <summary>
        /// Completes once the request may be authorized with AccessToken.
        /// </summary>
        UniTask PrepareAuthorizationAsync();
    }
}
