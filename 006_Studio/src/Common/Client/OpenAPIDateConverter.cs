using Newtonsoft.Json.Converters;

namespace Studio.Common.Client
{
    /// <summary>
    /// Reads and writes dates of the backend's JSON as ISO 8601 date-times.
    /// </summary>
    public class OpenAPIDateConverter : IsoDateTimeConverter
    {
        public OpenAPIDateConverter()
        {
            DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK";
        }
    }
}
