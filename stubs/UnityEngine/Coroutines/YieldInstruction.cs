// Stand-in for the engine's YieldInstruction: base of the things a coroutine can yield.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
