// Stand-in for the engine's Collider: a shape on an object that physics queries can hit; a disabled
// one is not hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
