// Stand-in for UniTask's DelayType: which clock a Delay counts (scaled game time, unscaled game time, or real time).
namespace Cysharp.Threading.Tasks
{
    public enum DelayType
    {
        DeltaTime,
        UnscaledDeltaTime,
        Realtime,
        UnityTimeScale = DeltaTime
    }
}
