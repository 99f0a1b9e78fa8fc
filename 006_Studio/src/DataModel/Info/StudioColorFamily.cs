namespace Studio.DataModel.Info
{
    /// <summary>
    /// The colour families a colour finder filters by. A family's number is the colour group of
    /// StudioColorDefinition.txt; All (also AllColors) holds every colour.
    /// </summary>
    public enum StudioColorFamily
    {
        Neutral = 0,
        Magenta = 1,
        Orange = 2,
        Red = 3,
        Green = 4,
        Blue = 5,
        Cyan = 6,
        Violet = 7,
        All = 100,
        AllColors = All
    }
}
