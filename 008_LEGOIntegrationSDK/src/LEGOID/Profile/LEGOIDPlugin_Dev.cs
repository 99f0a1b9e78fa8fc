/*
 * Downloads the signed-in user's profile from the OpenID userinfo endpoint and wraps it for
 * callers. Download destroys any previous avatar texture and requests userinfo. It deserializes
 * the reply into a UserProfileModel and fetches the avatar through the avatar service. It then
 * raises OnProfileUpdateEvent and returns the profile. On a status other than 200 or 201 it logs
 * the exception and returns null, leaving UserProfile unchanged. UserProfileAdapter exposes the
 * model under IUserProfile names, and UserProfileModel's private setters are filled through a
 * contract resolver.
 */
using System;
using LEGO.IntegrationSDK.Base.Configuration;
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace LEGO.IntegrationSDK.LEGOID.Profile
{
	public class ProfileService : IProfileService
	{
		public event Action OnProfileUpdateEvent;
		
		private ConfigurationManager _configurationManager;
		private ProfileSettings _profileSettings;
		private AvatarService.IAvatarService _avatarService;
		private Base.Networking.IHttpService _httpService;

		public void Initialize()
		{
			LEGODebugLogger.LegoDebug(LogCategory.Info, "Profile service - Initialize");
			_profileSettings = new ProfileSettings();
			_configurationManager = LEGORoot.configurationManager;
			_avatarService = LEGORoot.avatarService;
			_httpService = LEGORoot.httpService;
		}
		
		public ProfileService InitializeForTests(ProfileSettings profileSettings, ConfigurationManager cfg, AvatarService.IAvatarService avatarService, Base.Networking.IHttpService httpService)
		{
			_profileSettings = profileSettings;
			_configurationManager = cfg;
			_avatarService = avatarService;
			_httpService = httpService;
			return this;
		}

		public IUserProfile UserProfile { get; private set; }

		public async System.Threading.Tasks.Task<IUserProfile> Download()
		{
			if (UserProfile?.Avatar != null)
			{
				// DestroyImmediate releases the old texture right away; the old profile object is
				// kept until a successful reply replaces it.
				UnityEngine.Object.DestroyImmediate(UserProfile.Avatar);
			}
			LEGODebugLogger.LegoDebug(LogCategory.Info, "Profile service - Start get userinfo");
			var result = await _httpService.Get(_configurationManager.openIDConfiguration.UserInfoEndpoint, null, null, true);
			if (result.StatusCode == 200 || result.StatusCode == 201)
			{
				LEGODebugLogger.LegoDebug(LogCategory.Info, "Profile service - Get userinfo ok, creating user profile");

				UserProfile = new UserProfileAdapter(CreateProfileModel(result.Data));
				
				LEGODebugLogger.LegoDebug(LogCategory.Info, "Profile service - not webgl, downloading avatar");

				// The avatar is keyed by the subject claim. A failed fetch leaves Avatar null, but
				// the profile is still returned and the event still fires.
				var avatarTexture2D = await _avatarService.FetchAvatar(UserProfile.UserID, _profileSettings.ImageType);
				LEGODebugLogger.LegoDebug(LogCategory.Info, "Avatar downloaded");
					
				UserProfile.Avatar = avatarTexture2D;
				LEGODebugLogger.LegoDebug(LogCategory.Info, "Profile service - calling on profile update event");
				OnProfileUpdateEvent?.Invoke();

				return UserProfile;
			}
			LEGODebugLogger.LegoDebug(LogCategory.Info, "Profile service - Request failed with following exception: " + result.Exception);

			return null;
		}

		/// <summary>
		/// Only drops the reference; the avatar texture is destroyed solely by the next Download.
		/// </summary>
		public void Clear()
		{
			UserProfile = null;
		}

		/// <summary>
		/// The resolver lets Json.NET write the private setters. Properties without JsonProperty,
		/// such as Sub, Name and Nickname, match JSON keys by name, which Json.NET does
		/// case-insensitively.
		/// </summary>
		private UserProfileModel CreateProfileModel(string data)
		{
			var settings = new JsonSerializerSettings();
			settings.ContractResolver = new Utils.JSON.PrivateSettersContractResolver();
			return JsonConvert.DeserializeObject<UserProfileModel>(data, settings);
		}
	}

	/// <summary>
	/// ImageType is get-only and never assigned, so it always holds AvatarImageType's default
	/// value.
	/// </summary>
	[Serializable]
	public class ProfileSettings
	{
		public AvatarService.AvatarImageType ImageType { get; }
	}

	public class UserProfileAdapter : IUserProfile
	{
		public UserProfileAdapter(UserProfileModel model)
		{
			_model = model;
		}

		public string DisplayName { get { return _model.Nickname; } }

		public string Username { get { return _model.Username; } }

		public AuthorizationLevel AccountLevel
		{
			get
			{
				// An unverified email maps to PlayAccount; only a verified one gives
				// EmailVerified.
				if (!_model.EmailVerified)
				{
					return AuthorizationLevel.PlayAccount;
				}
				else
				{
					return AuthorizationLevel.EmailVerified;
				}
			}
		}

		public string UserID { get { return _model.Sub; } }

		public string Country {  get { return _model.Country; } }

		public Texture2D Avatar { get; set; }

		public string[] Consents { get { return _model.Consents; } }

		public bool IsAdult { get { return _model.IsAdult; } }

		private readonly UserProfileModel _model;
	}

	[Serializable]
	public class UserProfileModel
	{
		[JsonProperty("preferred_username")]
		public string Username { get; private set; }

		public string Name { get; private set; }
		public string Nickname { get; private set; }

		[JsonProperty("isadult")]
		public bool IsAdult { get; private set; }

		[JsonProperty("email_verified")]
		public bool EmailVerified { get; private set; }
		public string Sub { get; private set; }

		[JsonProperty("country")]
		public string Country { get; private set; }

		[JsonProperty("consents")]
		public string[] Consents { get; private set; }

		/// <summary>
		/// Builds a model without JSON; Username, Name and Country stay null.
		/// </summary>
		public static UserProfileModel Create(string nickname, bool isAdult, bool emailVerified, string sub, string[] consents = null)
		{
			return new UserProfileModel
			{
				Nickname = nickname,
				Sub = sub,
				IsAdult = isAdult,
				EmailVerified = emailVerified,
				Consents = consents,
			};
		}
	}
}
