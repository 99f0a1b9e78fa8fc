/*
 * Declares bulk loading of brick meta information with progress reporting, and lookups keyed by
 * item number, some of them also taking a colour id.
 */
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services
{
    public interface IBrickMetaInfoService
    {
        bool IsLoadingAllMetaInfo { get; }
        BasicProgressData LoadAllMetaInfoProgressData { get; }

        UniTask LoadAllMetaInfoAsync();
        /// <summary>
        /// Returns loaded and total counts alongside the boolean.
        /// </summary>
        bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount);
        bool IsBrickMetaInfoLoaded(string blItemNo);
        BrickMetaInfo GetMetaInfo(string blItemNo);
        double GetWeight(string blItemNo);
        BrickColorInfo GetColorInfo(string blItemNo, int colorId);
        BrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId);
    }
}
