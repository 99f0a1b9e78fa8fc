/*
 * Fetches the featured items in English from the content API, maps each one to a FeaturedItem and
 * drops the dismissed ones. Only items shown once can be hidden: such an item is dropped when the
 * dismissed-item preferences report its title, and every other item always passes. A refused
 * request is logged as a warning and returns null, not an empty list, so callers must handle null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Studio.BFF.API;
using UnityEngine;

namespace Script.Services.FeaturedItems
{
    /// <summary>
    /// The featured items the backend lists, less the "once" items the user has dismissed; null
    /// when the backend refuses.
    /// </summary>
    public class FeaturedItemService : IFeaturedItemService
    {
        private readonly IContentAPI _contentAPI;
        private readonly IDismissedFeaturedItemPreferences _dismissedItems;

        public FeaturedItemService(IContentAPI contentAPI, IDismissedFeaturedItemPreferences dismissedItems)
        {
            _contentAPI = contentAPI;
            _dismissedItems = dismissedItems;
        }

        public async UniTask<IReadOnlyList<FeaturedItem>> GetItemsAsync(CancellationToken cancellationToken)
        {
            var response = await _contentAPI.GetFeaturedItemsAsync("en", cancellationToken);
            if (!response.StatusCodeIsOk)
            {
                Debug.LogWarning($"Featured items: {response.StatusCode} {response.ErrorText}");
                return null;
            }

            return response.Data.Items.Select(FeaturedItem.Map)
                .Where(item => item.DisplayMode != FeaturedItemDisplayMode.Once || !_dismissedItems.IsDismissed(item.Title))
                .ToList();
        }
    }
}
