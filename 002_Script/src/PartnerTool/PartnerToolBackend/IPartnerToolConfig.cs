namespace PartnerTool.PartnerToolBackend
{
    /// <summary>
    /// Where the partner tool backend is and the key it wants.
    /// </summary>
    public interface IPartnerToolConfig
    {
        string Endpoint { get; }

        string ApiKey { get; }
    }
}
