/*
 * Loads and saves a partner tool config as indented JSON in a fixed file under a cached
 * application-data directory, with all disk access going through an injected file-system service.
 * Reading when the file is missing writes a default config that holds only the default endpoint,
 * then returns it, so the first read creates the file. Later reads deserialize whatever the file
 * holds. Explicit updates and default creation share one save routine, which makes sure the
 * directory exists before writing.
 */
using System.IO;
using Newtonsoft.Json;
using StudioPath = Script.Supports.StudioPath;
using Studio.Application.Services;

namespace PartnerTool.PartnerToolBackend
{
	public class PartnerToolConfigFileIOService : IPartnerToolConfigFileIOService
	{
		private const string k_ConfigFile = "partner-tool-config.json";
		/// <summary>
		/// Endpoint put into a config created when no file exists yet; it is never applied to
		/// configs read from disk.
		/// </summary>
		private const string k_DefaultEndpoint = "https://partner-tool-api.example/api/";
		
		private readonly IFileSystemService _fileSystemService;
		private readonly StudioPath.CachedApplicationDataDirectory _applicationDataDirectory;

		/// <summary>
		/// Recomputed on every access from the cached directory, so reads and writes always use the
		/// same combined path.
		/// </summary>
		private string Path => System.IO.Path.Combine(_applicationDataDirectory.Path, k_ConfigFile);

		public PartnerToolConfigFileIOService(IFileSystemService fileSystemService, StudioPath.CachedApplicationDataDirectory applicationDataDirectory)
		{
			_fileSystemService = fileSystemService;
			_applicationDataDirectory = applicationDataDirectory;
		}
		
		public IPartnerToolConfig ReadConfigFileFromSystem()
		{
			if (!_fileSystemService.FileExists(Path))
			{
				return CreateDefaultConfigFile();
			}
			
			string json = _fileSystemService.ReadAllText(Path);
			
			// Deserializes into the concrete PartnerToolConfig type, since Json.NET cannot create
			// an instance of the interface.
			return JsonConvert.DeserializeObject<PartnerToolConfig>(json);
		}

        public void UpdateConfigFileOnSystem(IPartnerToolConfig config)
        {
	        SaveConfigToFile(Path, config);
        }

        private IPartnerToolConfig CreateDefaultConfigFile()
        {
	        var config = new PartnerToolConfig
	        {
		        Endpoint = k_DefaultEndpoint
	        };
	        // Written to disk before being returned, so the next read finds the file and skips
	        // this branch.
	        SaveConfigToFile(Path, config);
	        return config;
        }

		private void SaveConfigToFile(string path, IPartnerToolConfig config)
		{
			string json = JsonConvert.SerializeObject(config, Formatting.Indented);
			// Creating the directory first lets the write succeed on a first run, before the
			// application-data folder exists.
			_fileSystemService.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			_fileSystemService.WriteAllText(path, json);
		}
	}
}
