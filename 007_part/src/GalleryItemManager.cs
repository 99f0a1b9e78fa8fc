/*
 * Keeps paged gallery model lists, the user's own model list and thumbnail images in memory. Two
 * background worker threads fill this state; they start when the singleton is first created. UI
 * code polls the IsReadyTo methods: on a miss the page number or image URL is recorded as pending
 * and false is returned, and the workers later download it and store the result so the matching
 * Get call succeeds. Filter values are remembered between polls; a change clears cached pages and
 * flags any in-flight page download as stale. Image bytes are also written to, and read back from,
 * a local cache directory that mirrors the URL path.
 */
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System;
using System.Collections;

using UnityEngine;

/// <summary>
/// A singleton class  that downloads, caches and keeps gallery items.
/// </summary>
public class GalleryItemManager
{
    /// <summary>
    /// Each thread loops until Terminate sets mIsTerminated; both are created and started in Init.
    /// </summary>
    private Thread modelListRetrievingThread;
    private Thread imageRetrievingThread;

    /// <summary>
    /// Null until the worker stores a result, and reset to null by Refresh or by a changed
    /// publish-status preference. A failed fetch stores an empty list rather than null, so pollers
    /// stop waiting.
    /// </summary>
    private BLMUserModelList myStudioModelList;

    /// <summary>
    /// Written by the model-list worker after each fetch: true when the fetch returned null, false
    /// after a success.
    /// </summary>
    private bool m_hasNetworkProblem = false;
    public bool HasNetworkProblem { get { return m_hasNetworkProblem; } internal set { m_hasNetworkProblem = value; } }

    /// <summary>
    /// Page size the worker sends with every batched page request.
    /// </summary>
    public const int DefaultPageSize = 50;

    /// <summary>
    /// Pages fetched under the current filter values, keyed by page number; cleared whenever the
    /// filters change or Refresh runs.
    /// </summary>
    private Dictionary<int, BLMUserModelList> pageNumToModelListDic = new Dictionary<int, BLMUserModelList>();
    /// <summary>
    /// Raw image bytes by URL, shared with the image worker and guarded by syncRoot_image.
    /// </summary>
    private Dictionary<string, byte[]> urlToImageDic = new Dictionary<string, byte[]>();
    /// <summary>
    /// Decoded textures by URL, touched only by the two texture getters, which create Texture2D
    /// objects and so run on Unity's main thread.
    /// </summary>
    private Dictionary<string, Texture2D> urlToTexture = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Pages asked for but not yet fetched. Being a set, repeated polls for one page add it only
    /// once; the worker takes all of them as one batch.
    /// </summary>
    private HashSet<int> requestWaitingPageNumSet = new HashSet<int>();

    /// <summary>
    /// A queue, so images download in request order; the Contains check in IsReadyToImage keeps
    /// each URL queued at most once.
    /// </summary>
    private Queue<String> requestWaitingImageURLSet = new Queue<string>();

    /// <summary>
    /// One lock guards the model-list state and pending pages, the other the image bytes and image
    /// queue.
    /// </summary>
    private static object syncRoot_modelList = new object();
    private static object syncRoot_image = new object();

    /// <summary>
    /// Created lazily by Instance; construction also starts both worker threads.
    /// </summary>
    static GalleryItemManager _instance = null;

    /// <summary>
    /// Filter values of the latest page poll. The worker builds its query from these, so they
    /// describe the pages currently cached.
    /// </summary>
    int nLastSortType = 1;
    int nLastSortOrder = 1;
    int nLastPublishedFilter = 0;
    int nLastVisibilityFilter = 0;
    int nLastCategoryFilter = 0;
    int nLastUserId = 0;
    string strLastTextFilter = string.Empty;

    /// <summary>
    /// Publish status the my-studio list was fetched for; empty selects the merged studio-gallery
    /// plus unpublished list.
    /// </summary>
    string strLastMyStudioPublishStatus = string.Empty;

    /// <summary>
    /// Raised by IsReadyToGetMyStudioModelList and cleared by the worker once a list for the
    /// current status is stored.
    /// </summary>
    bool isWaitingMyStudioModelList = false;
    /// <summary>
    /// Raised whenever cached pages are cleared. The worker lowers it before each batch and drops
    /// that batch's results if it is raised again during the download.
    /// </summary>
    bool isNeedToAbortPrevRequest = false;

    /// <summary>
    /// Cache locations under StudioPathInfoManager.CachedGalleryItemDirectory: images go under img,
    /// mirroring the URL path, and each model gets a subfolder of model named by its id.
    /// </summary>
    private string filePathForCachedDefaultModelList = StudioPathInfoManager.CachedGalleryItemDirectory + "defaultModelList.json";
    private string directoryForCachedImage = StudioPathInfoManager.CachedGalleryItemDirectory + "img" + Path.DirectorySeparatorChar;
    private string directoryForCachedIo = StudioPathInfoManager.CachedGalleryItemDirectory + "model" + Path.DirectorySeparatorChar;

    private GalleryItemManager()
    {
        Init();
    }

    /// <summary>
    /// The first access constructs the manager, which creates the cache directory and starts both
    /// worker threads.
    /// </summary>
    public static GalleryItemManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GalleryItemManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Gets the local .io path for the model, which requests a download when the file is absent,
    /// then asks BLStudio to open that path under the detail's file name.
    /// </summary>
    public bool ImportModel(BLMUserModelDetail modelDetail)
    {
        var strPath = GetFilePathForModel(modelDetail.idModel);
        Debug.Log(strPath + ": " + modelDetail.strModelFileName);
        if (string.IsNullOrEmpty(strPath))
            return false;

        BLStudio.Instance.openModelByPath(strPath, true, modelDetail.strModelFileName, false);

        return true;
    }

    /// <summary>
    /// Precondition: IsReadyToGetModelList returned true for nPage; otherwise the dictionary
    /// indexer throws KeyNotFoundException.
    /// </summary>
    public BLMUserModelList GetModelList(int nPage)
    {
        return pageNumToModelListDic[nPage];
    }

    /// <summary>
    /// Returns null until the worker has stored a list for the current publish status.
    /// </summary>
    public BLMUserModelList GetMyStudioModelList()
    {
        return myStudioModelList;
    }

    /// <summary>
    /// Decodes the bytes into a texture once per URL and reuses it afterwards. IsReadyToImage must
    /// have returned true for url, because the byte lookup uses the indexer. LoadImage resizes the
    /// 1x1 texture to the image's real size.
    /// </summary>
    public Texture2D GetImage(string url)
    {
        Texture2D texture;
        if (urlToTexture.TryGetValue(url, out texture) == false)
        {
            byte[] bytes;
            lock (syncRoot_image) { bytes = urlToImageDic[url]; }
            texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            urlToTexture[url] = texture;
        }

        return texture;
    }

    /// <summary>
    /// Blocking variant: on a texture miss it tries the disk cache, otherwise downloads on the
    /// calling thread and saves the bytes to disk. It then stores bytes and texture, so GetImage
    /// and IsReadyToImage see them too.
    /// </summary>
    public Texture2D GetImageForModelDetail(string url)
    {
        Texture2D texture;
        if (urlToTexture.TryGetValue(url, out texture) == false)
        {
            // For a bit improvement, check if it is already cached.

            var bytes = LoadCachedImage(url);
            if (bytes == null)
            {
                // If not, download from PriviNex and cache it.

                bytes = PriviNexAPIForGallery.Instance.DownloadData(url);
                WriteImageToLocal(url, bytes);
            }

            lock (syncRoot_image) { urlToImageDic[url] = bytes; }

            texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);
            urlToTexture[url] = texture;
        }

        return texture;
    }


    /// <summary>
    /// Polling check for the user's own models. If the publish-status preference differs from the
    /// last one seen, the old list is dropped and a fetch is requested. Example: the status goes
    /// from empty to "unpublished"; the list becomes null, this returns false, and the worker then
    /// fetches only unpublished models.
    /// </summary>
    public bool IsReadyToGetMyStudioModelList()
    {
        var nCurPublishFilter = Preferences.Instance.HomeScreenConfig.Filter_MyStudio_PublishStatus;

        if (strLastMyStudioPublishStatus != nCurPublishFilter)
        {
            lock (syncRoot_modelList)
            {
                myStudioModelList = null;
                isWaitingMyStudioModelList = true;
                strLastMyStudioPublishStatus = nCurPublishFilter;
            }
        }

        // Any non-null list counts as ready, including the empty one stored after a failed fetch.
        if (myStudioModelList != null)
        {
            return true;
        }
        else
        {
            // Raising the flag on every miss keeps the worker trying, for example while the user
            // is not logged in.
            isWaitingMyStudioModelList = true;
            return false;
        }
    }

    /// <summary>
    /// Reads sort and filter values from the home-screen preferences and passes them to the full
    /// overload.
    /// </summary>
    public bool IsReadyToGetModelList(int nPage, int nPageSize, int idUser = 0, string strTextFilter = "")
    {
        var nCurSortType = Preferences.Instance.HomeScreenConfig.Filter_SortType;
        var nCurSortOrder = Preferences.Instance.HomeScreenConfig.Filter_SortOrder;
        var nCurPublishFilter = Preferences.Instance.HomeScreenConfig.Filter_Published;
        var nCurVisibilityFilter = Preferences.Instance.HomeScreenConfig.Filter_Visibility;
        var nCurCategoryFilter = Preferences.Instance.HomeScreenConfig.Filter_CategoryType;

        return IsReadyToGetModelList(nPage, nPageSize, nCurSortType, nCurSortOrder, 
            nCurPublishFilter, nCurVisibilityFilter, nCurCategoryFilter, strTextFilter, idUser);
    }

    /// <summary>
    /// Polling check for one page. A change in any filter or in the user id empties the page cache
    /// and pending set and raises the abort flag before the new values are stored, so pages from
    /// different filters never mix. On a miss the page is queued for the worker and false is
    /// returned; the caller polls again later.
    /// </summary>
    public bool IsReadyToGetModelList(int nPage, int nPageSize, int nSortType, int nSortOrder,
        int nPublishedFilter, int nVisibilityFilter, int nCategoryFilter, string strTextFilter, int idUser)
    {
        if (nLastSortType      != nSortType      || nLastSortOrder != nSortOrder || 
            nLastPublishedFilter != nPublishedFilter ||
            nLastVisibilityFilter != nVisibilityFilter ||
            nLastCategoryFilter != nCategoryFilter ||
            strLastTextFilter != strTextFilter ||
            nLastUserId     != idUser)
        {
            lock (syncRoot_modelList)
            {
                pageNumToModelListDic.Clear();
                requestWaitingPageNumSet.Clear();
                isNeedToAbortPrevRequest = true;
            }

            // The worker reads these fields when it builds its next request.
            nLastSortType = nSortType;
            nLastSortOrder = nSortOrder;
            nLastPublishedFilter = nPublishedFilter;
            nLastVisibilityFilter = nVisibilityFilter;
            nLastCategoryFilter = nCategoryFilter;
            strLastTextFilter   = strTextFilter;
            nLastUserId = idUser;
        }

        if (pageNumToModelListDic.ContainsKey(nPage))
        {
            return true;
        }
        else
        {
            lock (syncRoot_modelList)
            {
                if (requestWaitingPageNumSet.Contains(nPage) == false)
                    requestWaitingPageNumSet.Add(nPage);
            }
            return false;
        }
    }

    /// <summary>
    /// Drops cached pages, pending page requests and the my-studio list, and marks any in-flight
    /// page batch as stale. Images are kept. The my-studio list is fetched again only after
    /// IsReadyToGetMyStudioModelList raises its waiting flag.
    /// </summary>
    public void Refresh()
    {
        lock (syncRoot_modelList)
        {
            pageNumToModelListDic.Clear();
            requestWaitingPageNumSet.Clear();

            myStudioModelList = null;
            isNeedToAbortPrevRequest = true;
        }
    }

    /// <summary>
    /// Checks memory first, then the disk cache, which fills memory on a hit. Otherwise the URL is
    /// queued once for the image worker and false is returned.
    /// </summary>
    public bool IsReadyToImage(string url)
    {
        bool isContained;
        lock (syncRoot_image) { isContained = urlToImageDic.ContainsKey(url); }
        if (isContained == true)
        {
            return true;
        }
        else
        {
            // For a bit improvement, check if it is already cached.

            var bytes = LoadCachedImage(url);
            if (bytes != null)
            {
                lock (syncRoot_image) { urlToImageDic[url] = bytes; }
                return true;
            }

            lock (syncRoot_image)
            {
                if (requestWaitingImageURLSet.Contains(url) == false)
                    requestWaitingImageURLSet.Enqueue(url);
            }

            return false;
        }
    }

	/// <summary>
	/// Logs the cache path for a sample URL and its file-name and directory parts.
	/// </summary>
	public void Test()
	{
		var strPathCached = GetCachedPathForImage("//file.privinex.com/19/871/871217.png");
		Debug.Log(strPathCached);

		var strFileName = Path.GetFileName(strPathCached);
		var strDirectory = Path.GetDirectoryName(strPathCached);

		Debug.Log(strFileName + ", " + strDirectory);
	}


    /// <summary>
    /// Builds model/&lt;id&gt;/&lt;id&gt;.io under the cache root and calls DownloadIOFile for that
    /// path when the file is absent; the path is returned either way.
    /// </summary>
    private  string GetFilePathForModel(int idModel)
    {
		var strDirTarget = directoryForCachedIo + idModel;
        var strPath = strDirTarget + Path.DirectorySeparatorChar + idModel + ".io";

        if (File.Exists(strPath) == false)
        {
            PriviNexAPIForGallery.Instance.DownloadIOFile(idModel, strPath);
        }
        return strPath;
    }


	/// <summary>
	/// Creates the target directory first, because File.WriteAllBytes does not create missing
	/// folders.
	/// </summary>
	private void WriteImageToLocal(string url, byte[] imgInBytes)
	{
		var strPathCached = GetCachedPathForImage(url);
        var strDirTarget = Path.GetDirectoryName(strPathCached);

        if (!Directory.Exists(strDirTarget))
        {
            Directory.CreateDirectory(strDirTarget);
        }

        File.WriteAllBytes(strPathCached, imgInBytes);
	}


	/// <summary>
	/// Null means a cache miss, which callers treat as a download being needed.
	/// </summary>
	private byte[] LoadCachedImage(string url)
	{
		var strPathCached = GetCachedPathForImage(url);

		// Check if the image is already cached

		if (File.Exists(strPathCached) == false)
		    return null;

		return File.ReadAllBytes(strPathCached);
	}
	
	/// <summary>
	/// A URL carrying the expected host prefix maps to the image cache directory plus the rest of
	/// the URL; any other URL yields null.
	/// </summary>
	private string GetCachedPathForImage(string url)
	{
		if (url.StartsWith("//file.privinex.com/"))
			return directoryForCachedImage + url.Substring("//file.privinex.com/".Length);

		return null;
	}

	
    /// <summary>
    /// Ensures the cache root exists, then starts both worker loops.
    /// </summary>
    private void Init()
    {
        if (!Directory.Exists(StudioPathInfoManager.CachedGalleryItemDirectory))
        {
            Directory.CreateDirectory(StudioPathInfoManager.CachedGalleryItemDirectory);
        }

        modelListRetrievingThread = new Thread(new ThreadStart(retrieveModelListFromBL_Thread));
        modelListRetrievingThread.Start();

        imageRetrievingThread = new Thread(new ThreadStart(retrieveImageFromBL_Thread));
        imageRetrievingThread.Start();
    }

    /// <summary>
    /// Checked at the top of each worker loop; once set, each thread finishes its current pass and
    /// exits.
    /// </summary>
    private bool mIsTerminated = false;
    public void Terminate()
    {
        mIsTerminated = true;
    }

    /// <summary>
    /// Each pass idles 100 ms when nothing is pending and waits 1 s when offline or when the online
    /// check throws. It then refreshes the my-studio list if asked and finally fetches every
    /// pending page in one call, using the last remembered filters.
    /// </summary>
    private void retrieveModelListFromBL_Thread()
    {
        List<int> arrPageForMultiRequest = new List<int>();

        while (!mIsTerminated)
        {
            if (requestWaitingPageNumSet.Count == 0 && !isWaitingMyStudioModelList)
            {
                Thread.Sleep(100);
                continue;
            }

            try
            {
                if (!PriviNexAPIClient.Instance.IsOnLine())
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
            catch
            {
                Thread.Sleep(1000);
                continue;
            }

            try
            {
                if (isWaitingMyStudioModelList)
                {
                    if (PriviNexManager.Instance.IsLoggedIn)
                    {
                        // Copied so the result can be compared with the status still current after
                        // the slow fetch.
                        var strPublishStatus = strLastMyStudioPublishStatus;
                        BLMUserModelList newStudioModelList;
                        if (strPublishStatus == string.Empty)
                        {
                            // 둘 다 호출하여 합치자!

                            var myModelList = PriviNexAPIForGallery.Instance.GetMyModelList(1, 1, "studio-gallery");
                            var unpublishedModelList = PriviNexAPIForGallery.Instance.GetMyModelList(1, 1, "unpublished");

                            var mergedModelList = new BLMUserModelList();
                            // The total is the sum of both totals, or 0 when either fetch failed.
                            mergedModelList.nTotalCnt = (myModelList != null && unpublishedModelList != null) ?
                                myModelList.nTotalCnt + unpublishedModelList.nTotalCnt : 0;

                            if (myModelList != null && unpublishedModelList != null)
                            {
                                List<BLMUserModelBasic> lstModel = new List<BLMUserModelBasic>();

                                foreach (var oneModel in myModelList.arrModels)
                                {
                                    lstModel.Add(oneModel);
                                }

                                foreach (var oneModel in unpublishedModelList.arrModels)
                                {
                                    lstModel.Add(oneModel);
                                }


                                // Newest first by udtCreate: a larger value sorts earlier.
                                // Example: values 200 and 100 give a gap of 100, which is above 0,
                                // so 200 comes first.
                                lstModel.Sort((x, y) =>
                                {
                                    var nOrderGap = x.udtCreate - y.udtCreate;
                                    if (nOrderGap > 0)
                                        return -1;

                                    if (nOrderGap < 0)
                                        return 1;

                                    return 0;
                                });

                                mergedModelList.arrModels = lstModel.ToArray();
                            }

                            // If either fetch failed the result is null, which is stored below as
                            // an empty list with a network problem.
                            newStudioModelList = (myModelList != null && unpublishedModelList != null) ? mergedModelList : null;
                        }
                        else
                        {
                            newStudioModelList = PriviNexAPIForGallery.Instance.GetMyModelList(1, 1, strPublishStatus);
                        }

                        lock (syncRoot_modelList)
                        {
                            // If the status changed during the fetch, the result is dropped and
                            // the waiting flag stays set, so the next pass fetches for the new
                            // status.
                            if (strPublishStatus == strLastMyStudioPublishStatus)
                            {
                                if (newStudioModelList == null)
                                {
                                    myStudioModelList = new BLMUserModelList();
                                    HasNetworkProblem = true;
                                }
                                else
                                {
                                    myStudioModelList = newStudioModelList;
                                    HasNetworkProblem = false;
                                }

                                isWaitingMyStudioModelList = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                Thread.Sleep(1000);
            }

            try
            {
				//	사실 여기 아래도 굳이 Thread일 필요는 없지만...

                isNeedToAbortPrevRequest = false;

                arrPageForMultiRequest.Clear();

                // Pages are copied and cleared under the lock, so requests arriving during the
                // download go into the next batch.
                lock (syncRoot_modelList)
                {
                    arrPageForMultiRequest.AddRange(requestWaitingPageNumSet);
                    requestWaitingPageNumSet.Clear();
                }

                if (arrPageForMultiRequest.Count > 0)
                {
                    var newPagesModelListDic = PriviNexAPIForGallery.Instance.GetModelList(arrPageForMultiRequest, DefaultPageSize, 
                        nLastSortType, nLastSortOrder, nLastPublishedFilter, nLastVisibilityFilter, nLastCategoryFilter, strLastTextFilter, nLastUserId);

                    if (newPagesModelListDic != null)
                    {
                        lock (syncRoot_modelList)
                        {
                            // Stale results are discarded; later polls request those pages again
                            // under the new filters.
                            if (!isNeedToAbortPrevRequest)
                            {
                                foreach (var kv in newPagesModelListDic)
                                {
                                    pageNumToModelListDic[kv.Key] = kv.Value;
                                }
                            }
                        }

                        HasNetworkProblem = false;
                    }
                    else
                    {
                        // Failed pages are not re-queued here; the next IsReadyToGetModelList miss
                        // adds them again.
                        HasNetworkProblem = true;
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                continue;
            }
        }
    }

    /// <summary>
    /// Takes one URL per pass, downloads it, stores the bytes for IsReadyToImage and GetImage, and
    /// writes them to the disk cache. It waits 100 ms on an empty queue and 1 s when offline.
    /// </summary>
    private void retrieveImageFromBL_Thread()
    {
        while (!mIsTerminated)
        {
            if (requestWaitingImageURLSet.Count == 0)
            {
                Thread.Sleep(100);
                continue;
            }

            try
            {
                if (!PriviNexAPIClient.Instance.IsOnLine())
                {
                    Thread.Sleep(1000);
                    continue;
                }
            }
            catch
            {
                Thread.Sleep(1000);
                continue;
            }

            try
            {
                string strURL = null;
                lock (syncRoot_image)
                {
                    // The URL is removed before downloading, so a download that throws is retried
                    // only if IsReadyToImage queues the URL again.
                    strURL = requestWaitingImageURLSet.Dequeue();
                }

                var bytes = PriviNexAPIForGallery.Instance.DownloadData(strURL);
                lock (syncRoot_image) { urlToImageDic[strURL] = bytes; }
				WriteImageToLocal(strURL, bytes);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                continue;
            }
        }
    }
}
