using UnityEngine;

namespace Studio.UI.Components
{
    /// <summary>
    /// One image of a slide show; a null texture is still loading.
    /// </summary>
    public struct ImageSlideData
    {
        public Texture2D Texture { get; set; }
    }
}
