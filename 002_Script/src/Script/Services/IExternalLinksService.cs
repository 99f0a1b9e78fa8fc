/*
 * Resolves an ExternalLinkKeyEnum key to a URL, returning false when none is found.
 */
namespace Script.Services
{
    public interface IExternalLinksService
    {
        bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL);
    }
}
