using Cysharp.Threading.Tasks;

namespace Script.Services
{
    /// <summary>
    /// Items downloaded from the web once and kept in memory by URL.
    /// </summary>
    public interface IWebCache<T>
    {
        /// <summary>
        /// The cached item, or one download shared by every caller that asks for the same URL meanwhile.
        /// </summary>
        UniTask<T> GetOrDownload(string url);

        bool TryGetFromCache(string url, out T item);

        void ClearCache();

        public class Factory : Zenject.PlaceholderFactory<IWebCache<T>>
        {
        }
    }
}
