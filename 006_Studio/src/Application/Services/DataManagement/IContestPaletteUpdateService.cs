using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Brings the local contest palettes in line with the server's contest list.
    /// </summary>
    public interface IContestPaletteUpdateService
    {
        UniTask UpdateContestPaletteAsync(CancellationToken cancellationToken);
    }
}
