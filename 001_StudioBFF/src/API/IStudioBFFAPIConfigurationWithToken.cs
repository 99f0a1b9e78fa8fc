using Cysharp.Threading.Tasks;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a configuration with a supplied authentication token.
    /// </summary>
    public interface IStudioBFFAPIConfigurationWithToken : IStudioBFFAPIConfiguration
    {
        /// <summary>
        /// Access to accessToken replacement.
        /// </summary>
        void SetAccessToken(string accessToken);

        /// <summary>
        /// Set completion source for accessToken replacement.
        /// Accesss to old completion source (if any) of the access token replacement will be cancelled.
        /// </summary>         
        void SetAccessTokenCompletionSource(UniTaskCompletionSource<string> taskCompletionSource);
    }
}
