/*
 * Reads an optional JSON file of original-to-redirect URI pairs. Each pair is registered as a host
 * resolver on both the default request client and the injected client, and kept for lookup.
 * Initialization completes at most once, and EnsureInitialized lets other services run it before
 * they make requests.
 */
using Newtonsoft.Json;
using Studio.PriviNexAPI;
using Studio.Common.Client;
using Studio.Common.Path;
using System.Collections.Generic;
using Zenject;

namespace Studio.Application.Services
{
    public class ExternalEndPointsMapService : IExternalEndPointsMapService, IInitializable
    {
        private string _externalEndPointsMappingFilePath;

        private IFileSystemService _fileSystem;
        private IRequestClient _requestClient;

        /// <summary>
        /// Keyed by OriginalUri; when the file repeats an OriginalUri, the last RedirectUri wins.
        /// </summary>
        Dictionary<string, string> _endPointsDictionary = new Dictionary<string, string>();

        private bool _isInitialized;

        public ExternalEndPointsMapService(IFileSystemService fileSystem, 
                                           DynamicPathBase externalEndpointsMapFilePath,
                                           IRequestClient requestClient)
        {
            _externalEndPointsMappingFilePath = externalEndpointsMapFilePath.Path;
            _fileSystem = fileSystem;
            _requestClient = requestClient;
        }

        #region IInitializable

        public void Initialize()
        {
            if (_isInitialized)
                return;

            // A missing file leaves _isInitialized false, so every later call checks for the file
            // again.
            if (!_fileSystem.FileExists(_externalEndPointsMappingFilePath))
                return;

            // Malformed JSON throws here and leaves the service uninitialized.
            var endPointsMappings = JsonConvert.DeserializeObject<EndPointsMappingInfoJson>(_fileSystem.ReadAllText(_externalEndPointsMappingFilePath));
            
            foreach (var endPointMapping in endPointsMappings.EndPoints)
            {
                _endPointsDictionary[endPointMapping.OriginalUri] = endPointMapping.RedirectUri;
                RequestClient.DefaultClient.AddHostResolver(endPointMapping.OriginalUri, endPointMapping.RedirectUri);
                _requestClient.AddHostResolver(endPointMapping.OriginalUri, endPointMapping.RedirectUri);
            }
            
            _isInitialized = true;
        }

        public void EnsureInitialized()
        {
            Initialize();
        }

        #endregion

        #region IExternalEndPointsMapService

        /// <summary>
        /// Returns false with a null redirect for any URI that is not in the file, including when
        /// no file was loaded.
        /// </summary>
        public bool TryGetRedirectUriString(string originalUriString, out string redirectUri)
        {
            return _endPointsDictionary.TryGetValue(originalUriString, out redirectUri);
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Shape of the mapping file: an EndPoints array whose entries hold Description,
        /// OriginalUri and RedirectUri.
        /// </summary>
        private class EndPointsMappingInfoJson
        {
            public MappingEntry[] EndPoints { get; set; }
        }

        private class MappingEntry
        {
            public string Description { get; set; }
            public string OriginalUri { get; set; }
            public string RedirectUri { get; set; }
        }
        #endregion
    }
}
