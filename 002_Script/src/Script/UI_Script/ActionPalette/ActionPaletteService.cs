namespace Script.UI_Script.ActionPalette
{
    /// <summary>
    /// The action palettes' views are in no file of the first commit, so there is nothing to open
    /// or close yet.
    /// </summary>
    public class ActionPaletteService : IActionPaletteService
    {
        public void ActivateMoveTool()
        {
        }

        public void ActivateRotationTool()
        {
        }

        public void DestroyAllActionPalettes()
        {
        }
    }
}
