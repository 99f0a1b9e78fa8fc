namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// A palette such as My Collection became the building palette.
    /// </summary>
    public class ActiveBuildingPaletteAnalyticsEvent : IAnalyticsEvent
    {
        private readonly string _paletteName;

        public ActiveBuildingPaletteAnalyticsEvent(string paletteName)
        {
            _paletteName = paletteName;
        }

        public string EventName => "ActiveBuildingPalette: " + _paletteName;
    }
}
