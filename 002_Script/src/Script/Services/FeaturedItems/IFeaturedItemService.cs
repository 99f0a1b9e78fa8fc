/*
 * Fetches featured items asynchronously as a read-only list, cancellable through a token.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Script.Services.FeaturedItems {
	public interface IFeaturedItemService {
		UniTask<IReadOnlyList<FeaturedItem>> GetItemsAsync(CancellationToken cancellationToken);
	}
}
