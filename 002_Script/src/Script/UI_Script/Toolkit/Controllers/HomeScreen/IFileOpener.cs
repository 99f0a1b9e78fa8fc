namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// Opens a model file in the editor.
    /// </summary>
    public interface IFileOpener
    {
        public void OpenFile(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true);
    }
}
