namespace PriviNex.PartUtils
{
    /// <summary>
    /// The kind of an entry of the invalid-part table.
    /// </summary>
    public enum InvalidPartType
    {
        None,
    }
}
