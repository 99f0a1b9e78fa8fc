// Stand-in for UnityEngine.UIElements.Background: the image a background shows.
namespace UnityEngine.UIElements
{
    public struct Background
    {
        public Texture2D texture { get; set; }

        public RenderTexture renderTexture { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };

        public static Background FromRenderTexture(RenderTexture t) => new Background { renderTexture = t };
    }
}
