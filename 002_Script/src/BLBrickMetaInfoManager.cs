/*
 * Keeps brick metadata (weight and available colors) and per-color price info in memory, keyed by
 * lowercased item number. Lookups return whatever is already held and, when an entry is missing or
 * flagged for update, enqueue the item number for a background batch fetch. Initialize starts a
 * UniTask loop and a long-running task. While the third-party status service reports the service
 * available, the loop turns pending meta requests (up to 100 per pass) and all pending price
 * requests into batch API calls. The task writes each updated entry to its own JSON file.
 * LoadAllMetaInfoAsync first reads one combined JSON cache, then polls until every known item
 * number is loaded or progress stalls. Queues, sets and locks keep each item number pending at
 * most once, and Dispose cancels both loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Services;
using Studio.Application.Mapping;
using Studio.Application.Services;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Script.Supports.StudioPath;
using UnityEngine;
using Zenject;
using PriceGuideItemDTO = Studio.BFF.Model.PriceGuideItemDTO;

/// <summary>
/// Zenject calls Initialize after construction to start the background loops, and Dispose stops
/// them.
/// </summary>
public class BLBrickMetaInfoManager : IBrickMetaInfoService, IInitializable, IDisposable
{
    /// <summary>
    /// Folder under the cached application data directory that holds the combined cache file and
    /// one JSON file per item number.
    /// </summary>
    public static readonly string BLBrickMetaInfoFolderName = "BLBrickMetaInfoV2";
    public static readonly string AllBLBrickMetaInfoFileName = "BLBrickMetaInfo.dat";

    /// <summary>
    /// Set in the constructor and cleared in Dispose, so it is null after disposal.
    /// </summary>
    public static BLBrickMetaInfoManager Instance { get; private set; }

    public bool IsLoadingAllMetaInfo { get; private set; }

    /// <summary>
    /// Total starts at 2 (local cache step, then download step) and is replaced by the known-item
    /// count while downloading.
    /// </summary>
    public BasicProgressData LoadAllMetaInfoProgressData { get; } = new BasicProgressData(0, 0, "");

    /// <summary>
    /// Values are the same BrickColorInfo objects held in the meta entries' AvailableColors, so a
    /// price set through this dictionary is also written out when the meta entry is serialized.
    /// </summary>
    private Dictionary<(string, int), BrickColorInfo> blBrickColorInfoDic = new Dictionary<(string, int), BrickColorInfo>();
    private Dictionary<string, BrickMetaInfo> blBrickMetaInfoDic = new Dictionary<string, BrickMetaInfo>();

    /// <summary>
    /// Item numbers being moved out of the queue during the current pass; the enqueue methods check
    /// it so an item is not queued again meanwhile.
    /// </summary>
    private List<string> responseWaitingList_Meta = new List<string>();
    private List<string> responseWaitingList_Price = new List<string>();

    /// <summary>
    /// Each queue is paired with the set below: the queue keeps request order and the set gives a
    /// fast duplicate check. Both change together under the matching lock.
    /// </summary>
    private Queue<string> updateWaitingQueue_MetaInfo = new Queue<string>();
    private Queue<string> updateWaitingQueue_Price = new Queue<string>();

    private HashSet<string> updateWaitingSet_MetaInfo = new HashSet<string>();
    private HashSet<string> updateWaitingSet_Price = new HashSet<string>();

    /// <summary>
    /// Per-item throttles consulted before any item number is queued; a request the guard refuses
    /// is simply dropped.
    /// </summary>
    private readonly APICallSurgeGuard _apiCallSurgeGuard;
    private readonly APICallSurgeGuard _apiCallSurgeGuard_Price;

    /// <summary>
    /// Static, so the locks are shared by every instance of the class.
    /// </summary>
    private static readonly object syncRoot_MetaInfo = new object();
    private static readonly object syncRoot_Price = new object();

    private readonly string _cachedBLBrickMetaInfoDirectory;
    private readonly string _cachedBLBrickMetaInfoFilePath;

    /// <summary>
    /// Hands item/meta pairs from the fetch code to the writer task, which runs on another thread.
    /// </summary>
    private readonly ConcurrentQueue<MetaInfoQueueItem> _metaInfoToWriteToDisk = new ConcurrentQueue<MetaInfoQueueItem>();

    /// <summary>
    /// Cancels only the disk writer task; the fetch loop has its own token source created in
    /// Initialize.
    /// </summary>
    private readonly CancellationTokenSource _threadCancellationTokenSource = new CancellationTokenSource();

    private IPriceGuideAPI _priceGuideAPI;
    private IItemInfoAPI _itemInfoAPI;
    private IPartInfoService _partIdInfoManager;
    private Preferences _preferences;
    private LazyInject<IThirdPartyServicesStatusService> _thirdPartyServicesStatusService;

    public BLBrickMetaInfoManager(
        CachedApplicationDataDirectory cachedApplicationDataDirectory,
        IPartInfoService partIdInfoManager,
        IPriceGuideAPI priceGuideAPI,
        IItemInfoAPI itemInfoAPI,
        Preferences preferences,
        LazyInject<IThirdPartyServicesStatusService> thirdPartyServicesStatusService
    )
    {
        _partIdInfoManager = partIdInfoManager;
        _apiCallSurgeGuard = new APICallSurgeGuard(30);
        _apiCallSurgeGuard_Price = new APICallSurgeGuard(30);
        _priceGuideAPI = priceGuideAPI;
        _itemInfoAPI = itemInfoAPI;

        // Resulting layout: <cache dir>/BLBrickMetaInfoV2/BLBrickMetaInfo.dat, with per-item files
        // beside it.
        _cachedBLBrickMetaInfoDirectory = Path.Combine(cachedApplicationDataDirectory.Path, BLBrickMetaInfoFolderName);
        _cachedBLBrickMetaInfoFilePath = Path.Combine(_cachedBLBrickMetaInfoDirectory, AllBLBrickMetaInfoFileName);
        _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
        _preferences = preferences;
        Instance = this;
    }

    public async UniTask LoadAllMetaInfoAsync()
    {
        IsLoadingAllMetaInfo = true;

        LoadAllMetaInfoProgressData.Text = "Loading available bricks info...";
        LoadAllMetaInfoProgressData.ProgressValue = 0;
        LoadAllMetaInfoProgressData.Total = 2;

        // Yields once so observers can see the loading flag and progress text before the file read
        // starts.
        await UniTask.Yield();

        // The result is ignored: a missing or unreadable cache just leaves more items for the
        // polling loop to fetch.
        await LoadAllMetaInfoFromLocalCacheAsync();
        LoadAllMetaInfoProgressData.ProgressValue = 1;

        // Without the service, loading ends with whatever the local cache supplied.
        if (await _thirdPartyServicesStatusService.Value.IsPriviNexServiceAvailableAsync())
        {
            var prevLoadedCount = 0;
            var retryCnt = 0;
            var isMetaInfoUpdated = false;
            var numOfMetaFromCachedFile = blBrickMetaInfoDic.Count;
            // Each AllMetaInfoAreLoaded call also enqueues every missing item, so the loop both
            // drives the background fetches and waits for them, checking once a second.
            while (true)
            {
                if (AllMetaInfoAreLoaded(out var loadedCount, out var totalCount))
                {
                    break;
                }

                isMetaInfoUpdated = true;
                LoadAllMetaInfoProgressData.Text = "Download available bricks info...";
                LoadAllMetaInfoProgressData.ProgressValue = loadedCount;
                LoadAllMetaInfoProgressData.Total = totalCount;

                // Stall detection: if loadedCount changes to 500 and then stays at 500, retryCnt
                // counts 1, 2 … 11 on the following checks and the loop gives up at 11, about
                // eleven seconds without progress.
                if (prevLoadedCount == loadedCount)
                {
                    retryCnt++;
                }
                else
                {
                    retryCnt = 0;
                }
                if (retryCnt > 10)
                {
                    Debug.LogException(new Exception($"Failed to load all meta info. LocalCache: {numOfMetaFromCachedFile}, Loaded: {loadedCount}, Total: {totalCount}"));
                    break;
                }

                prevLoadedCount = loadedCount;
                await UniTask.Delay(1000);
            }

            // The combined file is rewritten only if at least one check found missing items, and
            // the write is not awaited.
            if (isMetaInfoUpdated)
            {
                SaveAllMetaInfoToLocalCacheAsync().Forget();
            }
        }
        // Marked complete whether the loop finished, stalled, or never ran.
        LoadAllMetaInfoProgressData.ProgressValue = LoadAllMetaInfoProgressData.Total;
        IsLoadingAllMetaInfo = false;
    }

    /// <summary>
    /// Counts only non-empty item numbers that don't start with '-'. As a side effect, each
    /// unloaded item is queued for fetching through IsBrickMetaInfoLoaded.
    /// </summary>
    public bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount)
    {
        var result = true;
        loadedCount = totalCount = 0;
        foreach (var blItemNo in _partIdInfoManager.GetKnownBLItemNos())
        {
            if (string.IsNullOrEmpty(blItemNo)) continue;
            if (blItemNo.StartsWith("-")) continue;

            totalCount++;
            if (!IsBrickMetaInfoLoaded(blItemNo))
            {
                result = false;
            }
            else
            {
                loadedCount++;
            }
        }

        return result;
    }

    /// <summary>
    /// Empty input counts as loaded so it never holds up AllMetaInfoAreLoaded; the key is
    /// lowercased because dictionary keys are stored that way.
    /// </summary>
    public bool IsBrickMetaInfoLoaded(string blItemNo)
    {
        if (string.IsNullOrEmpty(blItemNo)) return true;

        blItemNo = blItemNo.ToLower();
        if (blBrickMetaInfoDic.TryGetValue(blItemNo, out var metaInfo))
        {
            if (!metaInfo.IsNeedToUpdate)
            {
                return true; // Already loaded
            }
        }

        // Reached for both missing and stale entries; the enqueue itself skips duplicates and
        // throttled items.
        EnqueueBrickMetaInfoRequest(blItemNo);
        return false;
    }

    /// <summary>
    /// Returns the held entry even when it is stale, while queuing a refresh, so callers get old
    /// data instead of nothing. Returns null for empty or '-'-prefixed numbers and for unknown
    /// items.
    /// </summary>
    public BrickMetaInfo GetMetaInfo(string blItemNo)
    {
        if (string.IsNullOrEmpty(blItemNo) || blItemNo.StartsWith('-'))
        {
            return null;
        }

        blItemNo = blItemNo.ToLower();

        if (!blBrickMetaInfoDic.TryGetValue(blItemNo, out var metaInfo))
        {
            metaInfo = null;
        }

        if (metaInfo == null || metaInfo.IsNeedToUpdate)
            EnqueueBrickMetaInfoRequest(blItemNo);

        return metaInfo;
    }

    /// <summary>
    /// A missing entry yields a weight of 0 plus a warning; the lookup also queues the item for
    /// fetching.
    /// </summary>
    public double GetWeight(string blItemNo)
    {
        blItemNo = blItemNo.ToLower();

        var metaInfo = GetMetaInfo(blItemNo);

        if (metaInfo != null)
            return metaInfo.Weight;

        Debug.LogWarning("Could not get meta info mass for BLItemNumber " + blItemNo);

        return 0f;
    }

    /// <summary>
    /// Tries in order: the color dictionary, then this item's per-item cache file, then queues a
    /// price fetch and seeds the dictionary with the meta entry's colors. The last path still
    /// returns null, but a later call finds the seeded (price-less) entry.
    /// </summary>
    public BrickColorInfo GetColorInfo(string blItemNo, int colorId)
    {
        blItemNo = blItemNo?.ToLower();
        var colorInfoKey = GenerateKeyForColorInfo(blItemNo, colorId);
        if (blBrickColorInfoDic.TryGetValue(colorInfoKey, out var colorInfo))
        {
            return colorInfo;
        }

        var metaInfo = GetMetaInfo(blItemNo);
        if (metaInfo == null) return null;
        // The per-item file replaces the meta entry's colors and fills the dictionary, so the key
        // is looked up again.
        if (TryLoadBrickPriceMetaInfoFromLocal(blItemNo, metaInfo))
        {
            if (blBrickColorInfoDic.TryGetValue(colorInfoKey, out colorInfo))
            {
                return colorInfo;
            }
        }

        EnqueuePriceInfoRequest(blItemNo);
        // A meta entry that has been found but has no color array gives no entries to seed.
        if (metaInfo.AvailableColors == null) return null;
        foreach (var info in metaInfo.AvailableColors)
        {
            blBrickColorInfoDic[GenerateKeyForColorInfo(blItemNo, info.ColorId)] = info;
        }

        return null;
    }

    /// <summary>
    /// A price is returned only when its currency matches the preferred currency and it isn't
    /// flagged for update. Otherwise a price fetch is queued and null is returned.
    /// </summary>
    public BrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId)
    {
        blItemNo = blItemNo.ToLower();
        var colorInfo = GetColorInfo(blItemNo, colorId);
        if (colorInfo == null) return null;
        // No price on the held color entry, so this tries to load this item's colors from its
        // per-item file before the checks below.
        if (colorInfo.PriceInfo == null)
        {
            var metaInfo = GetMetaInfo(blItemNo);
            if (metaInfo != null)
                TryLoadBrickPriceMetaInfoFromLocal(blItemNo, metaInfo);
        }
        if (colorInfo.PriceInfo?.Currency == null || !colorInfo.PriceInfo.Currency.Equals(_preferences.BLStudioConfig.DefaultCurrency.code) || colorInfo.PriceInfo.IsNeedUpdate)
        {
            EnqueuePriceInfoRequest(blItemNo);
            colorInfo = null;
        }
        return colorInfo?.PriceInfo;
    }

    /// <summary>
    /// Single place that defines the (lowercased item number, color id) key shape used by every
    /// color lookup.
    /// </summary>
    private static (string, int) GenerateKeyForColorInfo(string blItemNo, int colorId)
    {
        return (blItemNo, colorId);
    }

    /// <summary>
    /// Serializes the whole dictionary before its first await, then creates the folder if needed
    /// and writes UTF-8 text; callers use Forget and don't wait for it.
    /// </summary>
    private async UniTaskVoid SaveAllMetaInfoToLocalCacheAsync()
    {
        var jsonString = JsonConvert.SerializeObject(blBrickMetaInfoDic);
        if (!Directory.Exists(_cachedBLBrickMetaInfoDirectory))
        {
            Directory.CreateDirectory(_cachedBLBrickMetaInfoDirectory);
        }

        await File.WriteAllTextAsync(_cachedBLBrickMetaInfoFilePath, jsonString, Encoding.UTF8);
    }

    /// <summary>
    /// Returns false when the file is absent or the JSON fails to parse. Parsed entries are added
    /// with TryAdd, so entries already in memory win over the file.
    /// </summary>
    private async UniTask<bool> LoadAllMetaInfoFromLocalCacheAsync()
    {
        if (!File.Exists(_cachedBLBrickMetaInfoFilePath))
        {
            return false;
        }

        var readText = await File.ReadAllTextAsync(_cachedBLBrickMetaInfoFilePath, Encoding.UTF8);

        Dictionary<string, BrickMetaInfo> newMetaDic = null;
        try
        {
            newMetaDic = JsonConvert.DeserializeObject<Dictionary<string, BrickMetaInfo>>(readText);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }

        foreach (var (itemNo, metaInfo) in newMetaDic)
        {
            if (metaInfo == null)
            {
                Debug.LogError("BLBrickMetaInfoManager: Loaded meta info is null for BLItemNo: " + itemNo);
                continue;
            }

            // Normalizes a missing color array to empty so later code can enumerate it without
            // null checks.
            metaInfo.AvailableColors ??= Array.Empty<BrickColorInfo>();

            var availableColors = metaInfo.AvailableColors;
            // 0-color is invalid, so remove it if it exists. ONLY for Loading local cached info
            if (availableColors.Any(colorInfo => colorInfo.ColorId == 0))
            {
                metaInfo.AvailableColors = availableColors.Where(info => info.ColorId != 0).ToArray();
            }

            blBrickMetaInfoDic.TryAdd(itemNo, metaInfo);
        }

        return true;
    }

    /// <summary>
    /// Reads the per-item JSON file named after the item number and, on success, replaces the given
    /// entry's colors and updates the color dictionary. Returns false if the file is missing, has
    /// no colors, has only color 0, or anything throws; on an exception the raw text is logged.
    /// </summary>
    private bool TryLoadBrickPriceMetaInfoFromLocal(string blItemNo, BrickMetaInfo metaInfo)
    {
        var readText = "";
        try
        {
            var path = Path.Combine(_cachedBLBrickMetaInfoDirectory, blItemNo);
            if (!File.Exists(path))
                return false;
            readText = File.ReadAllText(path, Encoding.UTF8);
            var availableColors = JsonConvert.DeserializeObject<BrickMetaInfo>(readText)?.AvailableColors;

            if (availableColors == null)
            {
                Debug.LogWarning($"BLItemNo: {blItemNo} locally cached Brick Meta Info was serialized with no Available Colors.");
                return false;
            }

            // 0-color is invalid, so remove it if it exists. ONLY for Loading local cached info
            if (availableColors.Any(colorInfo => colorInfo.ColorId == 0))
            {
                availableColors = availableColors.Where(info => info.ColorId != 0).ToArray();
            }

            if (availableColors.Length == 0)
            {
                return false;
            }

            foreach (var info in availableColors)
            {
                blBrickColorInfoDic[GenerateKeyForColorInfo(blItemNo, info.ColorId)] = info;
            }

            // Swapped in only after the dictionary is filled, so the entry and the dictionary
            // share the same objects.
            metaInfo.AvailableColors = availableColors;
        }
        catch (Exception e)
        {
            Debug.Log(readText);
            Debug.LogException(e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Created in Initialize; Dispose uses null-conditional calls in case Initialize never ran.
    /// </summary>
    private CancellationTokenSource _updateBrickMetaInfoCancellationTokenSource;

    public void Initialize()
    {
        _updateBrickMetaInfoCancellationTokenSource = new CancellationTokenSource();
        UpdateBrickInfoProcessAsync(_updateBrickMetaInfoCancellationTokenSource.Token).Forget();
        var cancellationToken = _threadCancellationTokenSource.Token;
        // LongRunning asks the default scheduler for a dedicated thread, since the writer polls
        // for the instance's whole lifetime.
        Task.Factory.StartNew(
            () => WriteQueuedMetaInfoFilesToDisk(cancellationToken),
            cancellationToken,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default
        );
    }

    /// <summary>
    /// Drains the queue every 100 ms. Cancellation is rethrown to end the task, and any other
    /// exception is logged so one failed write doesn't stop later ones.
    /// </summary>
    private async Task WriteQueuedMetaInfoFilesToDisk(CancellationToken cancellationToken)
    {
        while (true)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                while (_metaInfoToWriteToDisk.TryDequeue(out var queueItem))
                {
                    // The queued object is the live meta entry, so the file reflects its state
                    // when written, not when queued.
                    UpdateCachedLocalFile(queueItem.ItemNo, queueItem.MetaInfo);
                }

                await Task.Delay(100, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception("Error writing meta info to disk", e));
            }
        }
    }

    /// <summary>
    /// One file per item number, overwritten on each update; the folder is created on demand.
    /// </summary>
    private void UpdateCachedLocalFile(string itemNo, BrickMetaInfo metaInfo)
    {
        if (!Directory.Exists(_cachedBLBrickMetaInfoDirectory))
        {
            Directory.CreateDirectory(_cachedBLBrickMetaInfoDirectory);
        }

        var path = Path.Combine(_cachedBLBrickMetaInfoDirectory, itemNo);
        var jsonString = JsonConvert.SerializeObject(metaInfo);
        File.WriteAllText(path, jsonString, Encoding.UTF8);
    }

    /// <summary>
    /// Any exception from the status check counts as unavailable, so the scheduler loop keeps
    /// running.
    /// </summary>
    private async UniTask<bool> IsPriviNexServiceAvailableAsync()
    {
        try
        {
            return await _thirdPartyServicesStatusService.Value.IsPriviNexServiceAvailableAsync();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Checks about every 30 ms. It waits an extra second while the service is unavailable and 100
    /// ms while both queues are empty. Otherwise it starts a pass without awaiting it, so passes
    /// can overlap.
    /// </summary>
    private async UniTaskVoid UpdateBrickInfoProcessAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            await UniTask.Delay(30, cancellationToken: cancellationToken);
            if (!await IsPriviNexServiceAvailableAsync())
            {
                await UniTask.Delay(1000, cancellationToken: cancellationToken);
                continue;
            }

            if (updateWaitingQueue_MetaInfo.Count == 0 && updateWaitingQueue_Price.Count == 0)
            {
                await UniTask.Delay(100, cancellationToken: cancellationToken);
                continue;
            }

            // Only a synchronous failure in starting the pass is caught here; failures after its
            // first await are not seen by this catch.
            try
            {
                UpdateMetaInfoAsync(cancellationToken).Forget();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    /// <summary>
    /// Takes at most 100 meta requests per pass, leaving the rest queued for later passes, but
    /// takes every pending price request at once.
    /// </summary>
    private async UniTaskVoid UpdateMetaInfoAsync(CancellationToken cancellationToken)
    {
        var newWaitingList = new HashSet<string>();

        responseWaitingList_Meta.Clear();
        lock (syncRoot_MetaInfo)
        {
            for (var i = 0; i < 100; i++)
            {
                if (updateWaitingQueue_MetaInfo.Count == 0) break;

                var blItemNo = updateWaitingQueue_MetaInfo.Dequeue();
                updateWaitingSet_MetaInfo.Remove(blItemNo);

                responseWaitingList_Meta.Add(blItemNo);
            }
        }

        // Copies into a new HashSet owned by the batch, which also drops duplicates, so the shared
        // list can be cleared right after.
        for (var i = 0; i < responseWaitingList_Meta.Count; i++)
        {
            var itemNo = responseWaitingList_Meta[i];
            newWaitingList.Add(itemNo);
        }

        if (newWaitingList.Count != 0)
        {
            UpdateBrickMetaInfoAsync(newWaitingList, cancellationToken).Forget();
        }

        responseWaitingList_Meta.Clear();

        // Count is read outside the lock as a quick check; the drain inside the lock re-checks it.
        if (updateWaitingQueue_Price.Count != 0)
        {
            responseWaitingList_Price.Clear();
            lock (syncRoot_Price)
            {
                while (updateWaitingQueue_Price.Count != 0)
                {
                    var blItemNo = updateWaitingQueue_Price.Dequeue();
                    updateWaitingSet_Price.Remove(blItemNo);

                    responseWaitingList_Price.Add(blItemNo);
                }
            }
            // Passes a copy because the shared list is cleared on the next line while the batch is
            // still running.
            UpdateBrickPriceInfoAsync(new List<string>(responseWaitingList_Price)).Forget();
            responseWaitingList_Price.Clear();
        }
        newWaitingList.Clear();
    }

    /// <summary>
    /// Builds the request from new placeholder entries for unknown items and existing entries that
    /// need updating; current entries are skipped. If nothing remains, no call is made. Results
    /// land in the shared dictionaries and are queued for disk.
    /// </summary>
    private async UniTaskVoid UpdateBrickMetaInfoAsync(HashSet<string> blItemNos, CancellationToken cancellationToken)
    {
        var itemNoToMetaInfo = new Dictionary<string, BrickMetaInfo>();
        foreach (var blItemNo in blItemNos)
        {
            if (!blBrickMetaInfoDic.TryGetValue(blItemNo, out var currentMetaInfo))
            {
                itemNoToMetaInfo.Add(blItemNo, new BrickMetaInfo()); // placeholder
            }
            else if (currentMetaInfo.IsNeedToUpdate)
            {
                itemNoToMetaInfo.Add(blItemNo, currentMetaInfo);
            }
        }

        if (itemNoToMetaInfo.Count == 0)
            return;

        var request = ConvertMetaInfoToItemRequests(itemNoToMetaInfo);

        var metaInfoBatchQueryDTO = new ItemIDsBatchQueryDTO(request);
        var response = await _itemInfoAPI.PostBatchMetaInfoQueryAsync(metaInfoBatchQueryDTO, cancellationToken);

        // On a failed or empty response, placeholders are stored for items that had no entry, so
        // GetMetaInfo returns a non-null entry for them from then on.
        if (response == null || !response.StatusCodeIsOk || response.Data is not { Items: { Count: > 0 } })
        {
            foreach (var itemNo in itemNoToMetaInfo.Keys.Where(itemNo => !blBrickMetaInfoDic.ContainsKey(itemNo)))
            {
                blBrickMetaInfoDic[itemNo] = itemNoToMetaInfo[itemNo];
            }

            return;
        }

        foreach (var metaInfoDTO in response.Data.Items)
        {
            if (string.IsNullOrEmpty(metaInfoDTO?.ItemNumber))
            {
                continue;
            }

            // Response item numbers are lowercased to match the request keys.
            var metaInfo = itemNoToMetaInfo[metaInfoDTO.ItemNumber.ToLower()];
            // weight update
            metaInfo.Weight = metaInfoDTO.Weight;
            // colors update
            var availableColors = metaInfoDTO.Colors;
            if (availableColors == null)
            {
                metaInfo.AvailableColors = Array.Empty<BrickColorInfo>();
            }
            else
            {
                // Color 0 is removed from the response list before the array is sized, so the
                // array holds only valid colors.
                availableColors.RemoveAll(i => i.ColorId == 0);
                metaInfo.AvailableColors = new BrickColorInfo[availableColors.Count];
                for (var i = 0; i < availableColors.Count; i++)
                {
                    // New price-less color objects replace any dictionary entries for these keys,
                    // so a refreshed item's prices are fetched again through the price path.
                    var colInfo = new BrickColorInfo() { ColorId = availableColors[i].ColorId };
                    metaInfo.AvailableColors[i] = colInfo;

                    var colorInfoKey = GenerateKeyForColorInfo(metaInfoDTO.ItemNumber.ToLower(), colInfo.ColorId);
                    blBrickColorInfoDic[colorInfoKey] = colInfo;
                }
            }

            blBrickMetaInfoDic[metaInfoDTO.ItemNumber.ToLower()] = metaInfo;
            NotifyMetaInfoModifiedToModelAsync(metaInfoDTO.ItemNumber, false).Forget();
            _metaInfoToWriteToDisk.Enqueue(new(metaInfoDTO.ItemNumber.ToLower(), metaInfo));
        }

        // Stores every requested entry, including placeholders for items the response left out.
        foreach (var kvp in itemNoToMetaInfo)
        {
            blBrickMetaInfoDic[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Builds one request row per non-zero color of each item. GetMetaInfo here may itself queue a
    /// meta refresh for stale items.
    /// </summary>
    private async UniTaskVoid UpdateBrickPriceInfoAsync(List<string> blItemNoList)
    {
        var requestItemsList = new List<ItemIDWithColorDTO>();
        foreach (var itemNo in blItemNoList)
        {
            var metaInfo = GetMetaInfo(itemNo);
            if (metaInfo?.AvailableColors == null) continue;
            foreach (var info in metaInfo.AvailableColors)
            {
                if (info.ColorId == 0) continue; // 0-color is not exist.
                requestItemsList.Add(new ItemIDWithColorDTO(ItemTypeDTO.Part, itemNo, info.ColorId));
            }
        }
        if (requestItemsList.Count == 0)
            return;
        // Example: "NOK" maps to VATInc_NOK, while any unlisted code such as "JPY" falls back to
        // the USD variant.
        var vatTypeCode = _preferences.BLStudioConfig.DefaultCurrency.code switch
        {
            "EUR" => VATTypeDTO.VATInc_EUR,
            "NOK" => VATTypeDTO.VATInc_NOK,
            "GBP" => VATTypeDTO.VATInc_GBP,
            _ => VATTypeDTO.VATInc_USD
        };

        var queryDTO = new PriceGuideBatchQueryDTO(requestItemsList, vatTypeCode);
        APIResponse<PriceGuideBatchResponseDTO> response = await _priceGuideAPI.PostBatchPriceGuideQueryAsync(queryDTO);

        // On failure nothing is changed or re-queued; a later price lookup queues the item again
        // if its surge guard allows.
        if (response.StatusCodeIsOk == false)
        {
            Debug.LogWarning($"Batch price guide fetch failed with status code {response.StatusCode}.");
            return;
        }

        // Prices are attached only to color entries already in the dictionary; rows for unknown
        // keys are dropped.
        foreach (PriceGuideItemDTO item in response.Data.Items)
        {
            // The preferred currency code is passed to the mapping, and GetBLBrickPriceInfo later
            // compares the stored currency against it.
            BrickPriceInfo priceInfo = item.MapToDataModel(_preferences.BLStudioConfig.DefaultCurrency.code);
            var colorInfoKey = GenerateKeyForColorInfo(item.ItemNumber.ToLower(), item.ColorId);
            if (blBrickColorInfoDic.TryGetValue(colorInfoKey, out var colorInfo))
            {
                colorInfo.PriceInfo = priceInfo;
            }
        }

        // Each requested item is persisted and its model notified, because its shared color
        // objects may now carry prices.
        foreach (var blItemNo in blItemNoList)
        {
            _metaInfoToWriteToDisk.Enqueue(new(blItemNo, blBrickMetaInfoDic[blItemNo]));
            NotifyMetaInfoModifiedToModelAsync(blItemNo, true).Forget();
        }
    }

    /// <summary>
    /// Converts the meta info to item requests.
    /// </summary>
    /// <param name="itemNoToMetaInfo">The dictionary of itemNo to metaInfo.</param>
    /// <returns>The list of ItemIDDTOs</returns>
    private List<ItemIDDTO> ConvertMetaInfoToItemRequests(Dictionary<string, BrickMetaInfo> itemNoToMetaInfo)
    {
        // Also stamps LastUpdatedTime to now on every entry being requested, as a side effect;
        // every request uses the Part item type.
        var ret = new List<ItemIDDTO>(itemNoToMetaInfo.Count);
        foreach (var (itemNo, metaInfo) in itemNoToMetaInfo)
        {
            metaInfo.LastUpdatedTime = DateTime.Now;
            ret.Add(new ItemIDDTO(ItemTypeDTO.Part, itemNo));
        }
        return ret;
    }

    /// <summary>
    /// Drops the request if the item is already queued, is being collected into the current batch,
    /// or its surge guard refuses. The check and the enqueue share one lock so two callers can't
    /// add the same item.
    /// </summary>
    private void EnqueueBrickMetaInfoRequest(string blItemNo)
    {
        lock (syncRoot_MetaInfo)
        {
            if (updateWaitingSet_MetaInfo.Contains(blItemNo))
                return;
            if (responseWaitingList_Meta.Contains(blItemNo))
                return;
            if (!_apiCallSurgeGuard.IsReadyToCall(blItemNo))
                return;

            updateWaitingQueue_MetaInfo.Enqueue(blItemNo);
            updateWaitingSet_MetaInfo.Add(blItemNo);
        }
    }

    /// <summary>
    /// Same rules as the meta enqueue, applied with the price lock, list and guard.
    /// </summary>
    private void EnqueuePriceInfoRequest(string blItemNo)
    {
        lock (syncRoot_Price)
        {
            if (updateWaitingSet_Price.Contains(blItemNo))
                return;
            if (responseWaitingList_Price.Contains(blItemNo))
                return;
            if (!_apiCallSurgeGuard_Price.IsReadyToCall(blItemNo))
                return;

            updateWaitingQueue_Price.Enqueue(blItemNo);
            updateWaitingSet_Price.Add(blItemNo);
        }
    }

    /// <summary>
    /// Finds the first LDraw mapping for the item number and, if ModelLibrary returns a model for
    /// that file name, tells it its meta or price data changed.
    /// </summary>
    private async UniTaskVoid NotifyMetaInfoModifiedToModelAsync(string blItemNo, bool isPrice = false)
    {
        var ldrawItemNo = _partIdInfoManager.GetFirstMappingInfoFromBLItemNo(blItemNo.ToLower())?.LDrawItemNo;
        if (!string.IsNullOrEmpty(ldrawItemNo))
        {
            var modelData = ModelLibrary.Instance.GetModelForFileName(ldrawItemNo, false);
            modelData?.NotifyMetaInfoModified(isPrice);
        }

        await UniTask.Yield();
    }

    /// <summary>
    /// Cancels the fetch loop and the disk writer; items still in the write queue are not written.
    /// </summary>
    public void Dispose()
    {
        _updateBrickMetaInfoCancellationTokenSource?.Cancel();
        _updateBrickMetaInfoCancellationTokenSource?.Dispose();

        _threadCancellationTokenSource?.Cancel();
        _threadCancellationTokenSource?.Dispose();

        Instance = null;
    }

    /// <summary>
    /// Clears only the in-memory dictionaries; files on disk stay, and later lookups queue fetches
    /// again.
    /// </summary>
    public void ClearAllMetaInfo()
    {
        blBrickMetaInfoDic.Clear();
        blBrickColorInfoDic.Clear();
    }

    /// <summary>
    /// Pairs an item number with its live meta entry for the writer queue.
    /// </summary>
    private struct MetaInfoQueueItem
    {
        public readonly string ItemNo;
        public readonly BrickMetaInfo MetaInfo;

        public MetaInfoQueueItem(string itemNo, BrickMetaInfo metaInfo)
        {
            MetaInfo = metaInfo;
            ItemNo = itemNo;
        }
    }
}
