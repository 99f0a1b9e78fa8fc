/*
 * Builds the partner tool configuration for the Zenject container. It reads
 * partner-tool-config.json from the cached application data directory and deserializes it with
 * Newtonsoft.Json. A missing file throws FileNotFoundException. A file that deserializes to null,
 * such as the literal text null, throws JsonException. No default values are supplied.
 */
using System.IO;
using Newtonsoft.Json;
using Script.Supports.StudioPath;
using Studio.Application.Services;
using Zenject;

namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolConfigFactory : IFactory<IPartnerToolConfig>
    {
        private readonly CachedApplicationDataDirectory _applicationDataDirectory;
        private readonly IFileSystemService _fileSystemService;
        private const string k_ConfigFile = "partner-tool-config.json";
        
        public PartnerToolConfigFactory(
            CachedApplicationDataDirectory applicationDataDirectory, 
            IFileSystemService fileSystemService)
        {
            _applicationDataDirectory = applicationDataDirectory;
            _fileSystemService = fileSystemService;
        }

        public IPartnerToolConfig Create()
        {
            string partSetFilePath = Path.Combine(_applicationDataDirectory.Path, k_ConfigFile);
            // The path is built on every Create call, so each resolution reads the file again.
            if (!_fileSystemService.FileExists(partSetFilePath))
            {
                throw new FileNotFoundException("Configuration file not found: " + partSetFilePath);
            }

            string content = _fileSystemService.ReadAllText(partSetFilePath);

            // Newtonsoft matches property names case-insensitively by default. Keys absent from
            // the JSON leave Endpoint or ApiKey null, which this check does not catch.
            PartnerToolConfig configModel = JsonConvert.DeserializeObject<PartnerToolConfig>(content);
            if (configModel == null)
            {
                throw new JsonException("Failed to deserialize PartnerToolConfig from JSON.");
            }

            return configModel;
        }
    }
}
