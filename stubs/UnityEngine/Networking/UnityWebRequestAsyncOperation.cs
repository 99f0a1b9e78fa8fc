// Stand-in for the engine's UnityWebRequestAsyncOperation: done when the request has its answer.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Finish() => SetDone();
    }
}
