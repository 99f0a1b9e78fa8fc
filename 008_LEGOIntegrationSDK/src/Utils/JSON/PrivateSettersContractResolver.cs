using System;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace LEGO.IntegrationSDK.Utils.JSON
{
    /// <summary>
    /// Extends default resolver to look for private setters to make JSON Deserialize() work with plain SetProperty.
    /// </summary>
    public class PrivateSettersContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            if (!prop.Writable)
                prop.Writable = member.IsPropertyWithSetter();

            return prop;
        }
    }

    public class PrivateSetterCamelCasePropertyNamesContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            if (!prop.Writable)
                prop.Writable = member.IsPropertyWithSetter();

            return prop;
        }
    }

    internal static class MemberInfoExtensions
    {
        /// <summary>
        /// Only properties qualify; fields and get-only properties stay read-only.
        /// </summary>
        internal static bool IsPropertyWithSetter(this MemberInfo member)
        {
            var prop = member as PropertyInfo;
            return prop != null && prop.GetSetMethod(true) != null;
        }
    }

    public class VersionConverter : Newtonsoft.Json.Converters.VersionConverter
    {
        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader"/> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>The object value.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (reader.TokenType == JsonToken.String)
            {
                var token = (string)reader.Value;
                if (String.IsNullOrEmpty(token))
                    return null;

                // fill missing parts with zeros if any part missing
                switch (token.Split('.').Length)
                {
                    case 1:
                        token = $"{token}.0.0.0";
                        break;

                    case 2:
                        token = $"{token}.0.0";
                        break;

                    case 3:
                        token = $"{token}.0";
                        break;
                }

                try
                {
                    return new Version(token);
                }
                catch (Exception ex)
                {
                    // Non-numeric parts such as "a.b" end up here wrapped as a serialization
                    // error.
                    throw new JsonSerializationException("Error parsing version string: " + token, ex);
                }
            }

            throw new JsonSerializationException("Unexpected token or value when parsing version. Token: " +
                                                 reader.TokenType + ", Value: " + reader.Value);
        }
    }
}
