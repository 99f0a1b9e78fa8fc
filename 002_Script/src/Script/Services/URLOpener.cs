/*
 * Opens a URL with Unity's Application.OpenURL, first swapping in the redirect that the external
 * endpoints map returns for it, if there is one; OpenLink does the same through the link-handler
 * interface.
 */
using Studio.UI.Handler;

namespace Script.Services
{
    public class URLOpener : IURLOpener, ILinkHandler
    {
        private readonly Studio.Application.Services.IExternalEndPointsMapService _externalEndPointsMapService;

        public URLOpener(Studio.Application.Services.IExternalEndPointsMapService externalEndPointsMapService)
        {
            _externalEndPointsMapService = externalEndPointsMapService;
        }

        public void OpenLink(string link) => OpenURL(link);
        
        public void OpenURL(string url)
        {
            UnityEngine.Application.OpenURL(_externalEndPointsMapService.TryGetRedirectUriString(url, out var redirectedURL)
                ? redirectedURL
                : url);
        }
    }
}
