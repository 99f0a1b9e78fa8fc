// Stand-in for Unity.Services.Core.UnityServices: the engine's online services start at once (nothing to reach).
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}
