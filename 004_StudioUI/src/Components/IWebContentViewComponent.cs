using UnityEngine;

namespace Studio.UI.Components
{
    /// <summary>
    /// Web content shown as a column of entries: HTML blocks, images and links, in the order added.
    /// </summary>
    public interface IWebContentViewComponent
    {
        void Clear();

        void AddHTML(string html);

        /// <summary>
        /// Adds an image entry; null keeps its place until UpdateImage sets the texture.
        /// </summary>
        void AddImage(Texture2D texture);

        /// <summary>
        /// Adds a link entry; null text shows the url.
        /// </summary>
        void AddLink(string url, string text);

        /// <summary>
        /// Sets the texture of the image entry at this index (counting every entry added).
        /// </summary>
        void UpdateImage(int index, Texture2D texture);
    }
}
