namespace Script.UI_Script.ActionPalette
{
    /// <summary>
    /// Opens and closes the action palettes (the move and rotate handles shown on the selection).
    /// </summary>
    public interface IActionPaletteService
    {
        void ActivateMoveTool();

        void ActivateRotationTool();

        void DestroyAllActionPalettes();
    }
}
