// Stand-in for UnityEngine.UIElements.TimerState: times handed to a scheduled callback.
namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        public long start { get; set; }

        public long now { get; set; }

        public long deltaTime => now - start;
    }
}
