using Cysharp.Threading.Tasks;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a set of configuration settings
    /// </summary>
    public class StudioBFFAPIConfiguration : IStudioBFFAPIConfiguration
    {
        public string AccessToken { get; set; }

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
