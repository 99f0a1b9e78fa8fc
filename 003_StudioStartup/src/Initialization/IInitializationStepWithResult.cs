using Cysharp.Threading.Tasks;

namespace Studio.Startup.Initialization
{
    /// <summary>
    /// A step whose result later steps can await.
    /// </summary>
    public interface IInitializationStepWithResult<T> : IInitializationStep
    {
        UniTask<T> AwaitResultAsync();
    }
}
