// Stand-in for UniTask's UniTaskStatus: the state of a UniTask.
namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }
}
