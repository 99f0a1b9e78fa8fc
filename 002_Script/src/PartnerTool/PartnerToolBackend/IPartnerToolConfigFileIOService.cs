namespace PartnerTool.PartnerToolBackend
{
    /// <summary>
    /// Service responsible for reading and writing IPartnerToolConfig files from / to the system.
    /// </summary>
    public interface IPartnerToolConfigFileIOService
    {
        /// <summary>
        /// Reads and returns the config file from the system.
        /// </summary>
        IPartnerToolConfig ReadConfigFileFromSystem();

        /// <summary>
        /// Takes a config and updates the version on the system. 
        /// </summary>
        void UpdateConfigFileOnSystem(IPartnerToolConfig config);
    }
}
