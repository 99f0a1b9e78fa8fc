/*
 * Declares on-demand initialization and lookup of the redirect URI mapped to an original URI.
 */
namespace Studio.Application.Services
{
    public interface IExternalEndPointsMapService
    {
        void EnsureInitialized();
        bool TryGetRedirectUriString(string originalUri, out string redirectUri);
    }
}
