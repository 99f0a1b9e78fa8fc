namespace Script.Patcher
{
    /// <summary>
    /// Patcher update mode
    /// </summary>
    public enum UpdateModeT
    {
        /// <summary>
        /// Silent mode, only client downloads and install when a new version appear.
        /// </summary> 
        Silent,
        /// <summary>
        /// None mode, client does not update.
        /// </summary>
        None
    };
}
