using Cysharp.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// Opens files one after another, each once the one before is fully loaded.
    /// </summary>
    public interface IQueuedFileOpenService
    {
        void Enqueue(string filePath, bool setModified);

        void StartProcessingQueue();

        UniTask WaitForAllCurrentFilesToBeOpenedAsync();
    }
}
