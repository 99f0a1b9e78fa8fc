// Stand-in for the engine's Renderer: the material it would draw with; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material material { get; set; }

        public Material sharedMaterial
        {
            get => material;
            set => material = value;
        }
    }
}
