// Stand-in for the engine's Sprite: an image asset (no drawing here).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
