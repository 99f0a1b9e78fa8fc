/*
 * Toggles the like state of one item and refreshes the liked state of a list of items; both calls
 * take a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IGalleryModelLikeStatusUpdater
    {
        public UniTask ToggleModelLikeAsync(ICanToggleLikeStatus item, CancellationToken cancellationToken);

        public void UpdateModelsLikedStatus(IReadOnlyList<ICanToggleLikeStatus> itemControllers, CancellationToken cancellationToken);
    }
}
