using Cysharp.Threading.Tasks;

namespace Script.Services
{
    /// <summary>
    /// Opens and creates models.
    /// </summary>
    public interface IModelLoaderService
    {
        /// <summary>
        /// Opens the model by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="setToModified">if set to <c>true</c> [set to modified].</param>
        /// <param name="defaultFilePath">The default file path.</param>
        /// <param name="addToRecentlyOpenedModels">if set to <c>true</c> [add to recently opened models].</param>
        /// <param name="async">if set to <c>true</c> the caller does not wait for the file to be read.</param>
        void openModelByPath(string path, bool setToModified = false, string defaultFilePath = null,
            bool addToRecentlyOpenedModels = true, bool async = false);

        /// <summary>
        /// Opens a model that is already loaded as an LDrawFile.
        /// </summary>
        void openModelByLDrawFile(LDrawFile ldrawFile);
        
        /// <summary>
        /// Creates an empty model
        /// </summary>
        UniTask newEmptyModel();
    }
}
