using Cysharp.Threading.Tasks;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a set of configuration settings
    /// </summary>
    public class StudioBFFAPIConfiguration : IStudioBFFAPIConfiguration
    {
        public string AccessToken { get; set; }

        /// <summary>
        /// The backend's base address; the redirect file of ExternalEndPointsMapService may send it
        /// elsewhere.
        /// </summary>
        public string BasePath { get; set; } = "https://studio-bff.example/api/";

        public virtual void SetAccessToken(string accessToken)
        {
            AccessToken = accessToken;
        }

        public virtual UniTask PrepareAuthorizationAsync()
        {
            return UniTask.CompletedTask;
        }
    }
}
