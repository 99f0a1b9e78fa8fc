/*
 * Fetches user avatar images and checks item ownership against the "avatarservice" endpoint from
 * the application configuration. Initialize takes its dependencies from LEGORoot, while
 * InitializeForTests injects them and returns the instance for chaining. FetchAvatarBatch starts
 * one FetchAvatar per GUID concurrently and returns the textures in input order, with null where a
 * download failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System.Linq;
using LEGO.IntegrationSDK.Base.Configuration;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.Utils;

namespace LEGO.IntegrationSDK.LEGOID.AvatarService
{
	public class AvatarService : IAvatarService
	{
		private ConfigurationManager _configurationManager;
		private IHttpService _httpService;
		private ISession _session;

		public void Initialize()
		{
			_configurationManager = LEGORoot.configurationManager;
			_httpService = LEGORoot.httpService;
			_session = LEGORoot.session;
		}

		public AvatarService InitializeForTests(IHttpService httpService, ConfigurationManager configurationManager,
			ISession session)
		{
			_configurationManager = configurationManager;
			_httpService = httpService;
			_session = session;
			return this;
		}

		public async Task<IEnumerable<Texture2D>> FetchAvatarBatch(string[] userGuids, AvatarImageType avatarImage)
		{
			var loadedAvatarsTasks = userGuids.Select(userGuid => FetchAvatar(userGuid, avatarImage)).ToArray();
			var textures = await Task.WhenAll(loadedAvatarsTasks);

			return textures.ToList();
		}

		public async Task<Texture2D> FetchAvatar(string userGuid, AvatarImageType avatarImage)
		{
			// The path is appended straight to the endpoint, so the endpoint must end with a
			// slash. The result is <endpoint>api/avatar/<guid>/<enum member name>.
			var fetchImageUrl = $"{_configurationManager.applicationConfiguration.Endpoints["avatarservice"]}api/avatar/{userGuid}/{avatarImage.ToString()}";

			var response = await _httpService.GetTexture(new Uri(fetchImageUrl));

			if (response != null)
			{
				return response;
			}

			LEGODebugLogger.LegoDebug(LogCategory.Info, "Failed to download avatar.");
			return null;
		}

		/// <summary>
		/// Fetches the item list for a platform, "android" when none is given, using the session's
		/// bearer token. Ownership is decided by a plain substring search for "Id":"&lt;itemId&gt;"
		/// in the raw JSON, so spacing or key case in the response affects the result. Any status
		/// other than 200 returns false.
		/// </summary>
		public async Task<bool> HasItem(string itemId, string platform = null)
		{
			var auth = "Bearer " + _session.AccessToken;

			var headers = new Dictionary<string, string>
			{
				{"Authorization", auth},
				{"accept", "application/json"},
			};

			if (string.IsNullOrEmpty(platform)) platform = "android";

			var inventoryUri = new Uri($"{_configurationManager.applicationConfiguration.Endpoints["avatarservice"]}api/items?request.platform={platform}");

			var response = await _httpService.Get(inventoryUri, headers: headers);

			if (response.StatusCode == 200)
			{
				var jsonSerialized = response.Data;
				var id = "\"Id\":\"" + itemId + "\"";

				return jsonSerialized.Contains(id);
			}

			return false;
		}
	}
}
