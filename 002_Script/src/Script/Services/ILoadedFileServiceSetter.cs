/*
 * The write side of the loaded file: set it, clear it, or mark it dirty.
 */
namespace Script.Services
{
    public interface ILoadedFileServiceSetter
    {
        void SetLoadedFile(LDrawFile loadedFile);
        void ClearLoadedFile();
        void SetLoadedFileDirty(bool isDirty);
    }
}
