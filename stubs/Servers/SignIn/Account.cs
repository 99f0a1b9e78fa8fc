// An account of the stand-in sign-in service, as kept in data/accounts.json.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Studio.Stubs.SignIn
{
    /// <summary>
    /// Deleted carries JsonIgnore, so JSON never writes or reads it.
    /// </summary>
    public class Account
    {
        [JsonProperty("sub")] public string Sub;
        [JsonProperty("username")] public string Username;
        [JsonProperty("name")] public string Name;
        [JsonProperty("nickname")] public string Nickname;
        [JsonProperty("isadult")] public bool IsAdult;
        [JsonProperty("email_verified")] public bool EmailVerified;
        [JsonProperty("country")] public string Country;
        [JsonProperty("consents")] public List<string> Consents = new List<string>();
        [JsonProperty("items")] public List<string> Items = new List<string>();
        [JsonIgnore] public bool Deleted;
    }
}
