/*
 * Shows a scrolling grid of gallery models, either the public gallery or the my-studio list, while
 * creating only enough tile objects to cover the visible rows plus two. Update does the work in
 * response to flags. isNeedReInit rebuilds the item count and cache once the model list is ready.
 * isNeedReposition resizes the tile pool and maps each pooled tile to an item index.
 * UpdateModelTextures then fills, frame after frame, the tiles whose thumbnails have finished
 * loading. Scrolling, search, tab, login and layout events only set flags, so their effect appears
 * in the next Update.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps one model's basic record plus its loaded thumbnail; each accessor returns a neutral value
/// (null, -1 or false) while ModelBasic is unset.
/// </summary>
public class StudioModelInfo {
    private string uid;
    public Texture2D thumbnail;
    public Texture2D mainImage;
    public string ioFilePath;
    public string imageFilePath;
    private BLMUserModelDetail m_ModelDetail;
    public BLMUserModelBasic ModelBasic;

    public StudioModelInfo()
    {

    }

    public string Title
    {
        get
        {
            if (this.ModelBasic == null) return null;
            return this.ModelBasic.strModelName;
        }
    }
    /// <summary>
    /// -1 marks a missing basic record, so it can be told apart from a real count of zero.
    /// </summary>
    public int NumOfLikes
    {
        get
        {
            if (this.ModelBasic == null) return -1;
            return this.ModelBasic.nLikesCnt;
        }
    }

    public bool IsLiked
    {
        get
        {
            if (this.ModelBasic == null) return false;
            return this.ModelBasic.bIsLiked;
        }
        set
        {
            if (this.ModelBasic == null) return;
            this.ModelBasic.bIsLiked = value;
        }
    }

    /// <summary>
    /// Fetches the detail through the gallery API on first read and caches it, copying isMine from
    /// the basic record onto it.
    /// </summary>
    public BLMUserModelDetail ModelDetail
    {
        get
        {
            if (this.ModelBasic == null) return null;
            if (this.m_ModelDetail == null)
            {
                this.m_ModelDetail = PriviNexAPIForGallery.Instance.GetModelDetail(this.ModelBasic.idModel);
                this.m_ModelDetail.isMine = this.ModelBasic.isMine;
            }
            return this.m_ModelDetail;
        }
    }

    /// <summary>
    /// Reports whether the detail was already fetched, without starting the fetch that reading
    /// ModelDetail would.
    /// </summary>
    public bool IsReadyModelDetail
    {
        get { return this.m_ModelDetail != null; }
    }
}

public class HomeScreen_ScrollView : MonoBehaviour
{
    public delegate void IntDelegate(int numOfModels);
    /// <summary>
    /// Static, so listeners receive the total model count from whichever instance last rebuilt its
    /// list.
    /// </summary>
    public static IntDelegate onNumOfModelChanged = null;

    private enum GalleryModeT { Gallery, MyStudio }
    private GalleryModeT GalleryMode = GalleryModeT.Gallery;

    public SBTabControl m_TabControl_ExpandToFull;
    public SBTabControl m_TabControl_Mode;
    public UIWidget m_Widget_RecentCreations;
    public UIWidget m_Widget_GalleryItems;
    public GameObject m_GameObject_NetworkWarningMsg;
    public GameObject m_GameObject_Loading;
    public GameObject m_GameObject_NoResult;
    public GameObject m_GameObject_NoResult_MyStudio;
    public SBButton m_Button_CreateNew;
    public SBButton m_Button_GalleryTab;

    /// <summary>
    /// numOfItem is the total model count reported by the list; numOfImage is how many pooled tile
    /// objects currently exist under the grid.
    /// </summary>
    private int numOfItem = 0;
    private int numOfImage = 0;

    private const int ItemWidth = 160;
    private const int ItemHeight = 128;
    private const int ItemWidthWithPadding = ItemWidth + 8;
    private const int ItemHeightWithPadding = ItemHeight + 8;
    /// <summary>
    /// Models arrive in pages of this size; index / 50 + 1 gives the page and index % 50 the slot
    /// within it.
    /// </summary>
    private const int IMAGES_IN_PAGE = 50;

    /// <summary>
    /// Built model infos keyed by absolute item index; cleared on every re-init so a new search or
    /// mode shows no stale entries.
    /// </summary>
    private Dictionary<int, StudioModelInfo> indexToStudioModelInfoDic = new Dictionary<int, StudioModelInfo>();
    private List<Texture2D> texture2dList;

    public UIGrid uiGridForModelTexture;
    /// <summary>
    /// Set whenever tiles are added or removed so the cached child list is read again.
    /// </summary>
    bool isNeedToUpdateChildOfGridForModelTexture = true;
    public UIWidget m_Widget_scrollViewWidget;
    public UIPanel uiPanel;
    public UIScrollView uiScrollView;
    public UIScrollBar verticalScrollBar;
    public UIInput m_UIInput_Search;
    public UIEventListener m_EventListener_Search;
    string m_LastSearchKeyword = string.Empty;
    /// <summary>
    /// Shared by all instances and loaded from Resources the first time tiles are created.
    /// </summary>
    static GameObject TexturePrefab;
    public Texture2D defaultTextureForLoading;

    int m_LastSearchUserId = 0;

    /// <summary>
    /// Item range last laid out; -1 makes the next repositionTextures lay tiles out even if the
    /// range looks unchanged.
    /// </summary>
    int prevStartIndex = -1;
    int prevEndIndex = -1;

    /// <summary>
    /// Requests a re-init only when the trimmed input differs from the stored keyword, which Update
    /// then passes to the list readiness checks.
    /// </summary>
    private void OnHandleSearchKeywordChanged()
    {
        if (this.m_UIInput_Search.value.Trim() == this.m_LastSearchKeyword) return;
        this.m_LastSearchKeyword = this.m_UIInput_Search.value;
        this.isNeedReInit = true;
    }

    /// <summary>
    /// Runs on re-init: drops cached infos, takes the total count from page 1 or the my-studio
    /// list, shows the matching no-result message when it is zero, and reports the new count to
    /// listeners.
    /// </summary>
    void prepareIndexToStudioModelInfoDic()
    {
        this.indexToStudioModelInfoDic.Clear();

        BLMUserModelList list = null;
        if (this.GalleryMode == GalleryModeT.Gallery) list = GalleryItemManager.Instance.GetModelList(1);
        if (this.GalleryMode == GalleryModeT.MyStudio) list = GalleryItemManager.Instance.GetMyStudioModelList();

        this.numOfItem = list.nTotalCnt;

        if (this.numOfItem == 0)
        {
            if (this.GalleryMode == GalleryModeT.Gallery) this.m_GameObject_NoResult.SetActive(true);
            if (this.GalleryMode == GalleryModeT.MyStudio) this.m_GameObject_NoResult_MyStudio.SetActive(true);
        }
        else
        {
            this.m_GameObject_NoResult.SetActive(false);
            this.m_GameObject_NoResult_MyStudio.SetActive(false);
        }
        this.NotifyOnNumOfModelChanged();
    }

    private void NotifyOnNumOfModelChanged()
    {
        if (HomeScreen_ScrollView.onNumOfModelChanged != null) HomeScreen_ScrollView.onNumOfModelChanged(this.numOfItem);
    }

    /// <summary>
    /// Sizes the tile pool to the rows that fit in the scroll widget plus two spare rows, capped at
    /// the item count. Example: height 400 gives ceil(400 / 136) = 3 rows, width 700 gives 4
    /// columns, so the pool is (3 + 2) * 4 = 20, or 7 if there are only 7 items.
    /// </summary>
    void prepareTextures()
    {
        if (this.uiPanel == null || this.uiGridForModelTexture == null)
            return;

        int numOfColumn = this.getNumOfColumn();
        int numOfRowOnPanel = Mathf.CeilToInt((this.m_Widget_scrollViewWidget.height * 1f) / ItemHeightWithPadding);
        if (numOfRowOnPanel < 1) numOfRowOnPanel = 1;
        int expectedTotalTextureCount = (numOfRowOnPanel + 2) * numOfColumn;
        expectedTotalTextureCount = Mathf.Min(expectedTotalTextureCount, this.numOfItem);

        // Cleared even when the pool size is unchanged, so the following repositionTextures always
        // lays the tiles out again.
        this.prevStartIndex = -1;
        this.prevEndIndex = -1;

        if (this.numOfImage == expectedTotalTextureCount)
            return;

        this.isNeedToUpdateChildOfGridForModelTexture = true;

        if (this.numOfImage > expectedTotalTextureCount)
        {
            // Always removes at position expectedTotalTextureCount because each removal shifts
            // later entries down. DestroyImmediate takes the grid child away before the next
            // GetChild; Object.Destroy would leave it there until the end of the frame.
            for (int i = expectedTotalTextureCount; i < this.numOfImage; i++)
            {
                Object.Destroy(this.texture2dList[expectedTotalTextureCount]);
                this.texture2dList.RemoveAt(expectedTotalTextureCount);
                Object.DestroyImmediate(this.uiGridForModelTexture.GetChild(expectedTotalTextureCount).gameObject);
            }
        }
        else
        {
            if (HomeScreen_ScrollView.TexturePrefab == null) HomeScreen_ScrollView.TexturePrefab = Resources.Load("HomeScreen/ModelTexture") as GameObject;
            GameObject obj;
            for (int i = this.numOfImage; i < expectedTotalTextureCount; i++)
            {
                obj = GameObject.Instantiate<GameObject>(HomeScreen_ScrollView.TexturePrefab);
                obj.transform.SetParent(this.uiGridForModelTexture.transform);
                obj.name = "" + i;
                obj.transform.localScale = Vector3.one;
                obj.transform.position = Vector3.zero;
                UIWidget w = obj.GetComponent<UIWidget>();
                w.width = HomeScreen_ScrollView.ItemWidth;
                w.height = HomeScreen_ScrollView.ItemHeight;
                w.UpdateAnchors();
                this.texture2dList.Add(new Texture2D(HomeScreen_ScrollView.ItemWidth, HomeScreen_ScrollView.ItemHeight));
            }
        }
        this.numOfImage = expectedTotalTextureCount;
    }

    List<Transform> m_childListForModelTexture = null;
    /// <summary>
    /// Caches the grid's child list and reads it again only after the pool changed, since
    /// repositionTextures and UpdateModelTextures index it by pool slot.
    /// </summary>
    List<Transform> ChildListOfGridForBrickTexture
    {
        get
        {
            if (this.m_childListForModelTexture == null ||
            this.isNeedToUpdateChildOfGridForModelTexture)
            {
                this.m_childListForModelTexture
                    = this.uiGridForModelTexture.GetChildList();
                this.isNeedToUpdateChildOfGridForModelTexture = false;
            }
            return this.m_childListForModelTexture;
        }
    }

    /// <summary>
    /// Maps each pooled tile to an item index for the current scroll position and moves it to that
    /// cell. Every tile's info is cleared here, and UpdateModelTextures restores it from the cache
    /// on its next pass.
    /// </summary>
    void repositionTextures()
    {
        if (this.uiPanel == null || this.uiGridForModelTexture == null)
            return;
        int numOfColumn = this.getNumOfColumn();
        int numOfRow = Mathf.CeilToInt((this.m_Widget_scrollViewWidget.height * 1f) / ItemHeightWithPadding);
        int numOfVisibleRow = Mathf.FloorToInt((this.m_Widget_scrollViewWidget.height * 1f) / ItemHeightWithPadding);
        if (numOfColumn < 1) numOfColumn = 1;
        // A partial last row counts as a full row. Example: 10 items in 4 columns gives
        // 3 * 136 = 408.
        this.mTotalHeight = Mathf.CeilToInt(this.numOfItem * 1f / numOfColumn) * ItemHeightWithPadding;

        // Bar size is the visible share of the content, never below 0.05; value is scrolled
        // distance over scrollable distance. Example: widget 400, content 1360 gives 0.29; clip
        // offset y -480 gives 480 / 960 = 0.5.
        this.verticalScrollBar.barSize = Mathf.Max(
            this.m_Widget_scrollViewWidget.height / this.mTotalHeight, 0.05f);
        this.verticalScrollBar.value = -this.uiPanel.clipOffset.y
            / (this.mTotalHeight - this.m_Widget_scrollViewWidget.height);

        // A bar covering the whole content means nothing can scroll, so it is hidden.
        if (this.verticalScrollBar.barSize > 0.9999999f)
            this.verticalScrollBar.gameObject.SetActive(false);
        else
            this.verticalScrollBar.gameObject.SetActive(true);


        Vector2 vPos = this.uiGridForModelTexture.transform.localPosition;
        vPos.y = this.m_Widget_scrollViewWidget.height / 2;
        this.uiGridForModelTexture.transform.localPosition = vPos;

        int startIndex = 0;
        int lastIndex = 0;

        // With no items the scroll bar is still updated above, but no tile is touched.
        if (this.numOfItem == 0) return;

        int offset = 0;

        for (int i = 0; i < 2; i++)
        {
            startIndex = (int)(-this.uiPanel.clipOffset.y - offset) / HomeScreen_ScrollView.ItemHeightWithPadding * numOfColumn;
            startIndex = Mathf.Max(startIndex, 0);
        }

        // First visible row times columns gives the first item. Example: clip offset y -480 gives
        // 480 / 136 = 3 rows, so item 12 with 4 columns.
        startIndex = (int)(-this.uiPanel.clipOffset.y - offset) / HomeScreen_ScrollView.ItemHeightWithPadding * numOfColumn;
        startIndex = Mathf.Max(startIndex, 0);

        lastIndex = startIndex + (numOfRow * numOfColumn) - 1;
        // Capped by the last item and by the pool size, so the range never needs more tiles than
        // exist.
        lastIndex = Mathf.Min(new int[] { lastIndex, this.numOfItem - 1, startIndex + this.numOfImage - 1 });

        // Same range as the last layout: tiles are already in place.
        if (this.prevStartIndex == startIndex && this.prevEndIndex == lastIndex) return;

        this.prevStartIndex = startIndex;
        this.prevEndIndex = lastIndex;

        UIWidget w;
        UITexture uiTexture;

        // Rounds the start down to a multiple of the pool size, so slot i holds an item whose
        // index modulo the pool size is i, and a given item always lands in the same slot. Since
        // numOfItem > 0 here, prepareTextures left at least one tile and the division is defined.
        int startIndexForPrefab = (startIndex / this.numOfImage) * this.numOfImage;

        int panelStartX = -this.m_Widget_scrollViewWidget.width / 2 + HomeScreen_ScrollView.ItemWidthWithPadding / 2;
        int panelStartY = this.m_Widget_scrollViewWidget.height / 2 - HomeScreen_ScrollView.ItemHeightWithPadding / 2;

        panelStartX = 4;
        panelStartY = -4;

        HomeScreen_ModelTexture homeScreenModelTexture;
        List<Transform> childs = this.ChildListOfGridForBrickTexture;
        for (int i = this.numOfImage - 1; i >= 0; i--)
        {
            w = childs[i].GetComponent<UIWidget>();
            uiTexture = childs[i].Find("Texture").GetComponent<UITexture>();
            homeScreenModelTexture = childs[i].GetComponent<HomeScreen_ModelTexture>();

            int xPos = 0;
            int yPos = 0;
            int controlIndex = startIndexForPrefab + i;

            // A slot whose item lies more than one row above the range moves a pool length
            // forward, and one lying more than a row below moves a pool length back, provided the
            // new item exists. Example: pool 20, 4 columns, start 28: base 20, slot 0 maps to 20 <
            // 24, so it becomes item 40 if there are more than 40 items.
            if (controlIndex < startIndex - numOfColumn && controlIndex + this.numOfImage < this.numOfItem)
            {
                controlIndex += this.numOfImage;
            }
            else if (controlIndex > lastIndex + numOfColumn && controlIndex - this.numOfImage >= 0)
            {
                controlIndex -= this.numOfImage;
            }

            // Row and column of the item; item 13 with 4 columns sits in row 3, column 1.
            yPos = controlIndex / numOfColumn;
            xPos = controlIndex % numOfColumn;

            // Each tile falls back to the loading texture so UpdateModelTextures assigns its model
            // again, from the cache when already built.
            homeScreenModelTexture.ModelInfo = null;

            uiTexture.mainTexture = this.defaultTextureForLoading;
            uiTexture.width = ItemWidth;
            uiTexture.height = ItemHeight;

            // Slots past the last item get -1 and are hidden; UpdateModelTextures skips them.
            homeScreenModelTexture.Index = controlIndex >= this.numOfItem ? -1 : controlIndex;

            if (homeScreenModelTexture.Index < 0)
            {
                w.gameObject.SetActive(false);
            }
            else
            {
                w.gameObject.SetActive(true);
            }

            // Cells run right from x = 4 and down from y = -140 for row 0, one padded tile per
            // step. Example: row 2, column 1 gives x = 172, y = -272 - 136 - 4 = -412.
            w.SetRect(xPos * ItemWidthWithPadding + panelStartX,
                - yPos * ItemHeightWithPadding - ItemHeightWithPadding + panelStartY, ItemWidth, ItemHeight);
        }

        // Lets the scroll view recompute its content bounds after tiles moved or were hidden.
        this.uiScrollView.InvalidateBounds();

        // When all items fit in the fully visible rows, scrolling is pinned to the top and the
        // panel returns to its initial clip offset.
        if (this.numOfItem < numOfVisibleRow * numOfColumn)
        {
            this.verticalScrollBar.barSize = 1f;
            this.verticalScrollBar.value = 0f;
            this.uiPanel.clipOffset = this.defaultOffsetInt;
        }
    }
    /// <summary>
    /// Runs every frame after layout. For each tile without a model it asks for the tile's page
    /// and, once both page and thumbnail image are ready, builds and caches a StudioModelInfo and
    /// shows the image. Tiles not ready keep the loading texture and are tried again next frame.
    /// </summary>
    void UpdateModelTextures()
    {
        UITexture uiTexture;
        HomeScreen_ModelTexture homeScreenModelTexture;
        List<Transform> childs = this.ChildListOfGridForBrickTexture;
        // Equals the tile aspect 160 / 128 = 1.25; thumbnails narrower than this fit the tile
        // height, wider ones fit the width.
        float cropRatioFix = 0.5f / 0.4f;

        for (int i = 0; i < this.numOfImage; i++)
        {
            homeScreenModelTexture = childs[i].GetComponent<HomeScreen_ModelTexture>();
            uiTexture = childs[i].Find("Texture").GetComponent<UITexture>();

            if (homeScreenModelTexture.Index < 0) continue;

            // Pages start at 1: item 123 is on page 3, slot 23.
            int page = (homeScreenModelTexture.Index / HomeScreen_ScrollView.IMAGES_IN_PAGE) + 1;

            if (homeScreenModelTexture.ModelInfo == null)
            {
                BLMUserModelList list = null;

                if (this.GalleryMode == GalleryModeT.Gallery &&
                    GalleryItemManager.Instance.IsReadyToGetModelList(page
                    , HomeScreen_ScrollView.IMAGES_IN_PAGE, m_LastSearchUserId, m_LastSearchKeyword))
                    list = GalleryItemManager.Instance.GetModelList(page);
                if (this.GalleryMode == GalleryModeT.MyStudio
                    && GalleryItemManager.Instance.IsReadyToGetMyStudioModelList())
                    list = GalleryItemManager.Instance.GetMyStudioModelList();

                // A page not yet ready ends the pass for this frame, so later tiles wait as well.
                if (list == null) return;

                // The slot within the page is the index modulo the page size.
                BLMUserModelBasic modelBasic = list.arrModels[homeScreenModelTexture.Index % IMAGES_IN_PAGE];

                if (this.indexToStudioModelInfoDic.ContainsKey(homeScreenModelTexture.Index) == false)
                {
                    if (modelBasic == null) continue;
                    // Prefers the thumbnail image and falls back to the main image.
                    string url = modelBasic.dmMainThumb == null ? modelBasic.dmMainImage.url : modelBasic.dmMainThumb.url;
                    // Nothing is cached while the image is loading, so this tile is tried again
                    // next frame.
                    if (url == null || GalleryItemManager.Instance.IsReadyToImage(url) == false) continue;

                    StudioModelInfo storeItemInfo = new StudioModelInfo();
                    storeItemInfo.thumbnail = GalleryItemManager.Instance.GetImage(url);
                    storeItemInfo.ModelBasic = modelBasic;
                    this.indexToStudioModelInfoDic[homeScreenModelTexture.Index] = storeItemInfo;
                }

                homeScreenModelTexture.ModelInfo = this.indexToStudioModelInfoDic[homeScreenModelTexture.Index];
                if (homeScreenModelTexture.ModelInfo.thumbnail != null)
                {
                    uiTexture.mainTexture = homeScreenModelTexture.ModelInfo.thumbnail;

                    float textureRatio = 1f * homeScreenModelTexture.ModelInfo.thumbnail.width / homeScreenModelTexture.ModelInfo.thumbnail.height;

                    // Example: a 100 x 100 image (ratio 1) is shown at 128 x 128; a 400 x 200
                    // image (ratio 2) at 160 x 80.
                    if (cropRatioFix > textureRatio)
                    {
                        uiTexture.height = HomeScreen_ScrollView.ItemHeight;
                        uiTexture.width = Mathf.FloorToInt(textureRatio * HomeScreen_ScrollView.ItemHeight);
                    }
                    else
                    {
                        uiTexture.width = HomeScreen_ScrollView.ItemWidth;
                        uiTexture.height = Mathf.FloorToInt(HomeScreen_ScrollView.ItemWidth / textureRatio);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Set by scrolling, layout changes and re-init; Update then resizes the pool and lays tiles
    /// out again.
    /// </summary>
    bool isNeedReposition = true;
    private Vector3 defaultPanelPosition;

    void OnScrollViewMove()
    {
        this.isNeedReposition = true;

    }
    /// <summary>
    /// Keeps the grid at the panel's top-left corner, only while a building palette panel exists,
    /// and asks for a new layout.
    /// </summary>
    void UpdateAnchors()
    {
        if (BuildingPalettePanel.Current == null) return;

        this.uiGridForModelTexture.transform.localPosition = new Vector2(-this.uiPanel.width / 2, this.uiPanel.height / 2);
        this.isNeedReposition = true;
    }

    /// <summary>
    /// Both start true so the first Update loads the list and puts the scroll bar at the top once.
    /// </summary>
    bool isNeedReInit = true;
    bool isNeedResetScrollPos = true;
    void SetReInit()
    {
        this.isNeedReInit = true;
    }

    /// <summary>
    /// Asks the manager to fetch again, then re-inits so the grid waits for the new list.
    /// </summary>
    void RefreshContent()
    {
        GalleryItemManager.Instance.Refresh();
        this.isNeedReInit = true;
    }

    /// <summary>
    /// Expanded mode hides the recent-creations strip and moves the gallery and scroll widget tops
    /// up. Anchors are then refreshed and a new layout requested, since the visible height, and
    /// with it the pool size, changes.
    /// </summary>
    void UpdateLayoutForGalleryFullMode()
    {
        this.m_TabControl_ExpandToFull.SetActiveTab(Preferences.Instance.HomeScreenConfig.IsExpandingGallery ? 1 : 0, true);

        if (Preferences.Instance.HomeScreenConfig.IsExpandingGallery)
        {
            m_Widget_RecentCreations.gameObject.SetActive(false);
            m_Widget_GalleryItems.topAnchor.absolute = -8;
            m_Widget_scrollViewWidget.topAnchor.absolute = -78;
        }
        else
        {
            m_Widget_RecentCreations.gameObject.SetActive(true);
            m_Widget_GalleryItems.topAnchor.absolute = -230;
            m_Widget_scrollViewWidget.topAnchor.absolute = -300;
        }

        this.m_Widget_GalleryItems.BroadcastMessage("UpdateAnchors");
        this.m_Widget_scrollViewWidget.BroadcastMessage("UpdateAnchors");

        this.isNeedReposition = true;
    }

    /// <summary>
    /// Tab 0 is the public gallery, any other tab the my-studio list. The my-studio list needs a
    /// login: when logged out, a login dialog opens unless one is already open, the reload waits
    /// for its success, and cancel switches back to tab 0.
    /// </summary>
    private void HandleGalleryModeChanged(int index)
    {
        if (index == 0)
        {
            this.GalleryMode = GalleryModeT.Gallery;
        }
        else
        {
            this.GalleryMode = GalleryModeT.MyStudio;
        }

        if (this.GalleryMode == GalleryModeT.MyStudio)
        {
            if (PriviNexManager.Instance.IsLoggedIn == false)
            {
                if (LogInDialog.current == null)
                {
                    LogInDialog dialog = LogInDialog.Instantiate();
                    dialog.onSuccessLogIn += () => { this.isNeedReInit = true; };
                    dialog.onCancel += () => { this.m_TabControl_Mode.SetActiveTab(0, true); };
                }
            }
            else
            {
                this.isNeedReInit = true;
            }
        }
        else
        {
            this.isNeedReInit = true;
        }
    }

    /// <summary>
    /// Clip offset captured at start; repositionTextures restores it when all items fit.
    /// </summary>
    Vector2 defaultOffsetInt;
    private void InitComponents()
    {
        // Halves the scroll wheel speed on the Windows player only.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            this.uiScrollView.scrollWheelFactor = 0.5f;
        }

        this.defaultOffsetInt = this.uiPanel.clipOffset;
        this.defaultPanelPosition = this.uiPanel.transform.localPosition;

        this.UpdateLayoutForGalleryFullMode();
    }

    /// <summary>
    /// Scroll, scroll bar and search events only set flags or check the keyword; the actual work
    /// happens in Update.
    /// </summary>
    private void initEventHanlder()
    {
        this.uiScrollView.onMomentumMove += OnScrollViewMove;

        EventDelegate.Add(this.verticalScrollBar.onChange, this.UpdateUIPanelTransformBasedOnScrollBarPosition);
        EventDelegate.Add(this.m_UIInput_Search.onSubmit, this.OnHandleSearchKeywordChanged);
        EventDelegate.Add(this.m_UIInput_Search.onDeselected, this.OnHandleSearchKeywordChanged);

        this.m_EventListener_Search.onClick += (GameObject obj) =>
        {
            this.OnHandleSearchKeywordChanged();
        };

        foreach (GameObject button in this.m_TabControl_ExpandToFull.m_ContentList)
        {
            EventDelegate.Add(button.GetComponent<SBButton>().onClick, this.OnHandleClickExpandingGalleryView);
        }

        EventDelegate.Add(this.m_Button_CreateNew.onClick, () =>
        {
            BLStudio.Instance.newEmptyModel();
            HomeScreen.Current.HandleClose(false);
        });

        EventDelegate.Add(this.m_Button_GalleryTab.onClick, () =>
        {
            this.m_TabControl_Mode.SetActiveTab(0, true);
        });
        Preferences.Instance.HomeScreenConfig.onChangedFilter += SetReInit;
        Preferences.Instance.HomeScreenConfig.onChangedGalleryFullMode += UpdateLayoutForGalleryFullMode;
        this.m_TabControl_Mode.onActived += HandleGalleryModeChanged;
        // These handlers on shared objects are removed again in OnDestroy.
        HomeScreen_RefreshModelList.onClick += RefreshContent;
        PriviNexManager.Instance.onLogInStateChanged += RefreshContent;
    }

    private void OnHandleClickExpandingGalleryView()
    {
        Preferences.Instance.HomeScreenConfig.IsExpandingGallery = !Preferences.Instance.HomeScreenConfig.IsExpandingGallery;
        this.m_TabControl_ExpandToFull.SetActiveTab(Preferences.Instance.HomeScreenConfig.IsExpandingGallery ? 1 : 0, true);
    }

    /// <summary>
    /// Whole padded tiles that fit the width, at least 1. Example: width 700 / 168 = 4 columns.
    /// </summary>
    private int getNumOfColumn()
    {
        int numOfCol = this.m_Widget_scrollViewWidget.width / HomeScreen_ScrollView.ItemWidthWithPadding;
        if (numOfCol < 1) numOfCol = 1;
        return numOfCol;
    }

    void Start()
    {
        // The texture list has to exist before Update first calls prepareTextures.
        this.texture2dList = new List<Texture2D>();
        this.InitComponents();
        this.initEventHanlder();
    }

    /// <summary>
    /// The loading indicator and the scroll view are never shown together; showing the indicator
    /// also hides both no-result messages.
    /// </summary>
    void SetLoadingIndicator(bool isShow)
    {
        this.m_GameObject_Loading.SetActive(isShow);
        this.uiScrollView.gameObject.SetActive(!isShow);
        if (isShow)
        {
            this.m_GameObject_NoResult.SetActive(false);
            this.m_GameObject_NoResult_MyStudio.SetActive(false);
        }
    }

    /// <summary>
    /// Order matters: re-init rebuilds the count before prepareTextures sizes the pool from it, and
    /// layout runs before thumbnails are filled. Nothing past the readiness check runs until page 1
    /// with the current search, or the my-studio list, is ready, so the loading indicator stays up
    /// meanwhile.
    /// </summary>
    void Update()
    {
        if (this.isNeedReInit) this.SetLoadingIndicator(true);

        // The warning shows only while no items are known; a network problem with items already
        // listed keeps the current grid.
        if (GalleryItemManager.Instance.HasNetworkProblem && this.numOfItem == 0)
        {
            this.m_GameObject_NetworkWarningMsg.SetActive(true);
            this.SetLoadingIndicator(false);
        }
        else
        {
            this.m_GameObject_NetworkWarningMsg.SetActive(false);
        }

        if (this.GalleryMode == GalleryModeT.Gallery
            && GalleryItemManager.Instance.IsReadyToGetModelList(1, HomeScreen_ScrollView.IMAGES_IN_PAGE, m_LastSearchUserId, m_LastSearchKeyword) == false)
        {
            return;
        }
        else if (this.GalleryMode == GalleryModeT.MyStudio
            && GalleryItemManager.Instance.IsReadyToGetMyStudioModelList() == false)
        {
            return;
        }

        this.SetLoadingIndicator(false);

        if (this.isNeedReInit)
        {
            this.isNeedReInit = false;
            // Scrolls to the top; with value 0 the panel offset is 0 whatever the previous content
            // height was.
            this.verticalScrollBar.barSize = 1f;
            this.verticalScrollBar.value = 0f;
            this.UpdateUIPanelTransformBasedOnScrollBarPosition();

            this.prepareIndexToStudioModelInfoDic();
            this.isNeedReposition = true;
        }

        if (this.isNeedReposition)
        {
            this.isNeedReposition = false;
            this.prepareTextures();
            this.repositionTextures();
        }

        if (this.isNeedResetScrollPos)
        {
            this.isNeedResetScrollPos = false;
            this.verticalScrollBar.value = 0f;
        }

        this.UpdateModelTextures();

    }
    float mTotalHeight;

    /// <summary>
    /// Converts the bar value into a clip offset over the scrollable distance and moves the panel
    /// by the opposite amount, so the clip area stays still on screen while the content shifts.
    /// Example: value 0.5, content 1360, widget 400 gives clip y -480 and panel y 480.
    /// </summary>
    void UpdateUIPanelTransformBasedOnScrollBarPosition()
    {
        this.uiPanel.clipOffset = new Vector2(0f, -this.verticalScrollBar.value * (this.mTotalHeight - this.m_Widget_scrollViewWidget.height));
        this.uiPanel.transform.localPosition = new Vector3(0f, -this.uiPanel.clipOffset.y, 0f);
        this.isNeedReposition = true;
    }

    /// <summary>
    /// Removes the handlers from shared singletons and the static refresh event, which would
    /// otherwise keep calling into this destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        Preferences.Instance.HomeScreenConfig.onChangedFilter -= SetReInit;
        Preferences.Instance.HomeScreenConfig.onChangedGalleryFullMode -= UpdateLayoutForGalleryFullMode;
        HomeScreen_RefreshModelList.onClick -= RefreshContent;
        PriviNexManager.Instance.onLogInStateChanged -= RefreshContent;
    }
}
