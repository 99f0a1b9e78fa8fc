/*
 * Listens on the signal bus for upload-to-my-models outcomes and reports each one to analytics. A
 * success also triggers a cheapest-colour report for the loaded file. Initialize subscribes and
 * Dispose unsubscribes the same two handlers, so the two calls must run as a pair. The colour
 * report flattens the first submodel into parts and groups them with quantities. It asks the
 * cheapest-colour service about each distinct part, then sums counts and prices using item price
 * info and the user's config.
 */
using System;
using System.Collections.Generic;
using Script.Analytics;
using Script.PriviNex.Analytics;
using Script.Services;
using Script.Services.WantedLists;
using Studio.Application.Services;
using Studio.Application.Signals;
using UnityEngine;
using Zenject;

namespace Script.ActivityTracking.Services
{
    /// <summary>
    /// Reported only to analytics for now.
    /// </summary>
    public class UploadToMyModelsTrackingService : IInitializable, IDisposable
    {
        private readonly SignalBus _signalBus;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly ICheapestColorBrickService _cheapestColorBrickService;
        private readonly IBrickMetaInfoService _metaInfoManager;
        private readonly IColorLibrary _colorLibrary;
        private readonly ILoadedFileService _loadedFileService;
        private readonly IPartOutService _partOutService;
        private readonly Preferences _preferences;
        public UploadToMyModelsTrackingService(SignalBus signalBus,
                                               IStudioAnalyticsService analyticsService,
                                               ILoadedFileService loadedFileService,
                                               ICheapestColorBrickService cheapestColorBrickService,
                                               IBrickMetaInfoService metaInfoManager,
                                               IColorLibrary colorLibrary,
                                               IPartOutService partOutService,
                                               Preferences preferences)
        {
            _signalBus = signalBus;
            _studioAnalyticsService = analyticsService;
            _loadedFileService = loadedFileService;
            _cheapestColorBrickService = cheapestColorBrickService;
            _metaInfoManager = metaInfoManager;
            _colorLibrary = colorLibrary;
            _partOutService = partOutService;
            _preferences = preferences;
        }

        public void Initialize()
        {
            SubscribeToSignals();
        }

        public void Dispose()
        {
            UnsubscribeFromSignals();
        }

        /// <summary>
        /// Public, so it can be called outside the success signal. With no loaded file it logs an
        /// exception and reports nothing; otherwise it sends one event, with all-zero totals when
        /// the file has no submodels.
        /// </summary>
        public void ReportCheapestColorBrickUsage()
        {
            var ldrawFile = _loadedFileService.LoadedFile;
            if (ldrawFile == null)
            {
                Debug.LogException(new Exception("Current loadedFile is null.  Was unable to report Cheapest Color Brick usage."));
                return;
            }

            CollectCheapestColorBrickUsage(ldrawFile, out int totalNumberOfBricks, out int numberOfValidColorBricks, out int numberOfCheapestBricks, out double estimatedPrice, out double estimatedCheapestPrice);
            CheapestColorAnalyticsEvent cheapestColorAnalyticsEvent = new CheapestColorAnalyticsEvent(
                totalNumberOfBricks,
                numberOfValidColorBricks,
                numberOfCheapestBricks,
                estimatedPrice,
                estimatedCheapestPrice);
            
            _studioAnalyticsService.ReportAnalyticsEvent(cheapestColorAnalyticsEvent);
        }

        /// <summary>
        /// Fills five totals; all start at zero and stay zero when there are no submodels. Only the
        /// first submodel is counted, after the part-out service flattens it. totalNumberOfBricks
        /// counts every flattened part, while the valid count and both prices include only items
        /// with price info in their own colour.
        /// </summary>
        void CollectCheapestColorBrickUsage(LDrawFile ldrawFile,out int totalNumberOfBricks, out int numberOfValidColorBricks, out int numberOfCheapestBricks, out double estimatedPrice, out double estimatedCheapestPrice)
        {
            totalNumberOfBricks = 0;
            numberOfValidColorBricks = 0;
            numberOfCheapestBricks = 0;
            estimatedPrice = 0;
            estimatedCheapestPrice = 0;
            if (ldrawFile.SubModels.Count == 0)
            {
                return;
            }

            LDrawModel model = ldrawFile.SubModels[0];
            List<LDrawPart> bricks = new List<LDrawPart>();
            _partOutService.FlattenModel(model, bricks);
            totalNumberOfBricks = bricks.Count;
            // Groups the flattened list into parts and quantities, so each part is priced once and
            // multiplied by its count.
            Dictionary<LDrawPart, int> partQtyDic = new Dictionary<LDrawPart, int>();
            _partOutService.ConvertToPartQtyDictionary(bricks, partQtyDic);
            Dictionary<LDrawPart, int> cheapestPartDic = _cheapestColorBrickService.GetCheapestColorForBricks(new List<LDrawPart>(partQtyDic.Keys));
            
            foreach (var (part, qty) in partQtyDic)
            {
                LDrawPart brick = part;
                int numberOfBricks = qty;
                // Parts missing from the cheapest map get -1, which sends them to the else branch
                // unless their own colour code is also -1.
                var cheapestColorPartId = cheapestPartDic.GetValueOrDefault(brick, -1);
                // Non-item parts add nothing here, though they were already counted in
                // totalNumberOfBricks.
                if (brick.Model.IsBLItem)
                {
                    // This is a valid brick to compare color
                    var colorIdInPriviNex = _colorLibrary.GetBLColorIdFromLDrawId(brick.ColorCode);
                    var brickPriceInfo = _metaInfoManager.GetBLBrickPriceInfo(brick.Model.PartInfo.BLItemNo, colorIdInPriviNex);
                    // A part with no price info in its own colour is skipped entirely, adding to
                    // neither the valid count nor either price.
                    if (brickPriceInfo != null)
                    {
                        numberOfValidColorBricks += numberOfBricks;
                        // Example: a unit price of 0.10 and a quantity of 3 give 0.30, which is
                        // added to estimatedPrice, while numberOfValidColorBricks grows by 3.
                        var estimatedPriceForThisBrick = brickPriceInfo.GetPriceWithConfig(_preferences.BLStudioConfig) * numberOfBricks;
                        estimatedPrice += estimatedPriceForThisBrick;
                        // If the part already has its cheapest colour, the same 0.30 goes to the
                        // cheapest total. Otherwise the cheapest total gets that colour's price
                        // times the same quantity, or the same 0.30 when that colour has no price info.
                        if (brick.ColorCode == cheapestColorPartId)
                        {
                            // Only parts already in their cheapest colour add to
                            // numberOfCheapestBricks; parts in other colours add only to the
                            // cheapest price.
                            numberOfCheapestBricks += numberOfBricks;
                            estimatedCheapestPrice += estimatedPriceForThisBrick;
                        }
                        else
                        {
                            // The cheapest colour is an LDraw code, so it is mapped to an item
                            // colour id before the price lookup.
                            var blColorPartId = _colorLibrary.GetBLColorIdFromLDrawId(cheapestColorPartId);
                            var cheapestBrickPriceInfo = _metaInfoManager.GetBLBrickPriceInfo(brick.Model.PartInfo.BLItemNo, blColorPartId);
                            if (cheapestBrickPriceInfo != null)
                            {
                                estimatedCheapestPrice += cheapestBrickPriceInfo.GetPriceWithConfig(_preferences.BLStudioConfig) * numberOfBricks;
                            }
                            else
                            {
                                estimatedCheapestPrice += estimatedPriceForThisBrick;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The upload result is reported first, then the colour report, which reads the currently
        /// loaded file.
        /// </summary>
        private void OnUploadToMyModelsSucceed()
        {
            _studioAnalyticsService.ReportUploadMoc(true);
            ReportCheapestColorBrickUsage();
        }
        
        private void OnUploadToMyModelsFail()
        {
            _studioAnalyticsService.ReportUploadMoc(false);
        }

        /// <summary>
        /// The same method groups are passed to Subscribe and Unsubscribe, so the bus can match and
        /// remove these handlers on Dispose.
        /// </summary>
        private void SubscribeToSignals()
        {
            _signalBus.Subscribe<UploadToMyModelsSucceededSignal>(OnUploadToMyModelsSucceed);
            _signalBus.Subscribe<UploadToMyModelsFailedSignal>(OnUploadToMyModelsFail);
        }

        private void UnsubscribeFromSignals()
        {
            _signalBus.Unsubscribe<UploadToMyModelsSucceededSignal>(OnUploadToMyModelsSucceed);
            _signalBus.Unsubscribe<UploadToMyModelsFailedSignal>(OnUploadToMyModelsFail);
        }
    }
}
