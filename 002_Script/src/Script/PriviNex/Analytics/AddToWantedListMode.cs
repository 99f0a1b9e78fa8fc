namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// What a wanted list was made from.
    /// </summary>
    public enum AddToWantedListMode
    {
        Model,
        ModelWithoutPalette
    }
}
