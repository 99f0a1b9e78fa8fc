// Stand-in for the engine's RenderTexture: a texture a camera or video player draws into; here only its size.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, Experimental.Rendering.DefaultFormat format) : this(width, height, depth)
        {
        }

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public bool IsCreated() => m_Created;

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
        }

        private bool m_Created;
    }
}
