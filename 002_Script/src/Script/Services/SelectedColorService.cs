namespace Script.Services
{
    /// <summary>
    /// The colour selected in the building palette: the palette colour preference, which the
    /// palette gives its colour-16 parts.
    /// </summary>
    public class SelectedColorService : ISelectedColorService
    {
        private readonly Preferences _preferences;

        public SelectedColorService(Preferences preferences)
        {
            _preferences = preferences;
        }

        public int SelectedLDrawColor => _preferences.BLStudioConfig.PaletteColorCode;

        public void SelectColor(int colorCode)
        {
            _preferences.BLStudioConfig.PaletteColorCode = colorCode;
        }
    }
}
