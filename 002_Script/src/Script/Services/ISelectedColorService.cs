/*
 * Holds the selected LDraw color code and lets callers change it.
 */
namespace Script.Services
{
    public interface ISelectedColorService
    {
        int SelectedLDrawColor { get; }
        void SelectColor(int colorCode);
    }
}
