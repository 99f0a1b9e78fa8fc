using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace LEGO.IntegrationSDK.Base.Configuration
{
    /// <summary>
    /// The application's own settings, read from the JSON the GO URL serves (or its cache or the
    /// bundled default): client id, where the OpenID and URL configurations are downloaded, the
    /// service endpoints and free custom values.
    /// </summary>
    public class ApplicationConfiguration : GenericConfiguration
    {
        public ApplicationConfiguration(string json)
        {
            var root = JObject.Parse(json);
            Clientid = (string)root["ClientId"];
            Experience = (string)root["Experience"];
            OpenIdConfigDownloadUrl = (string)root["OpenIdConfigDownloadUrl"];
            UrlConfigurationDownloadAbsoluteUrl = (string)root["UrlConfigurationDownloadAbsoluteUrl"];
            Endpoints = (root["Endpoints"] as JObject)?.ToObject<Dictionary<string, JToken>>() ?? new Dictionary<string, JToken>();
            CustomValues = (root["CustomValues"] as JObject)?.ToObject<Dictionary<string, JToken>>() ?? new Dictionary<string, JToken>();
        }

        public virtual string Clientid { get; private set; }

        public virtual string Experience { get; private set; }

        public virtual string OpenIdConfigDownloadUrl { get; private set; }

        public virtual string UrlConfigurationDownloadAbsoluteUrl { get; private set; }

        public virtual Dictionary<string, JToken> Endpoints { get; private set; }

        public virtual Dictionary<string, JToken> CustomValues { get; private set; }
    }
}
