/*
 * Holds the backend endpoint and API key that PartnerToolApi copies at construction.
 */
namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolConfig : IPartnerToolConfig
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
    }
}
