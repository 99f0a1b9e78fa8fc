namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// What a set inventory's minifigures and sub-sets become: kept whole, left out, or broken into their parts.
    /// </summary>
    public enum LEGOSetPartOutHandling
    {
        Include,
        Exclude,
        PartOut
    }
}
