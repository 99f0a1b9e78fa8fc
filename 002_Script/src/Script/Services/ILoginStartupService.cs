/*
 * Performs an asynchronous login using saved login information.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface ILoginStartupService
    {
        UniTask LoginWithSavedInfoAsync();
    }
}
