/*
 * Home-screen overlay that switches between a home panel and a model-detail panel. Instantiate
 * loads the prefab under the overlay panel and publishes it through the static Current, which
 * Start also sets and OnDestroy clears, so at most one exists at a time. Closing can create an
 * empty model when no file is open.
 */
using UnityEngine;

public class HomeScreen : MonoBehaviour
{
    public GameObject m_GameObject_Contents_Home;
    public GameObject m_GameObject_Contents_ModelDetail;

    public SBButton m_Button_Close;

    public UILabel m_VersionLabel;

    public enum ModeT
    {
        Home,
        ModelDetail,
    }

    private ModeT m_Mode;
    /// <summary>
    /// Assigning the current mode does nothing; a change toggles the two content objects.
    /// </summary>
    public ModeT Mode
    {
        get { return m_Mode; }
        set
        {
            if (m_Mode == value)
            {
                return;
            }

            m_Mode = value;
            UpdateContentsForMode();
        }
    }

    /// <summary>
    /// The live home screen, or null when none exists.
    /// </summary>
    public static HomeScreen Current = null;

    /// <summary>
    /// Returns null when a home screen already exists. Otherwise it loads the prefab, parents it
    /// under the object named PanelForOverlay with unit scale and zero offset, and limits dragging
    /// to the panel of the first UIRoot.
    /// </summary>
    public static HomeScreen Instantiate()
    {
        if (HomeScreen.Current != null)
            return null;

        var goHomeScreen = (GameObject)GameObject.Instantiate(Resources.Load("HomeScreen/HomeScreen"));
        goHomeScreen.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        goHomeScreen.transform.localScale = Vector3.one;
        goHomeScreen.transform.localPosition = Vector3.zero;

        var dragScript = goHomeScreen.transform.GetComponent<UIDragObject>();
        dragScript.restrictWithinPanel = true;
        dragScript.contentRect = goHomeScreen.GetComponent<UIWidget>();
        dragScript.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        HomeScreen.Current = goHomeScreen.GetComponent<HomeScreen>();

        return HomeScreen.Current;
    }


    public BLMUserModelDetail CurrentModelDetail { get;  set; }
    public BLMUserModelBasic CurrentModelBasic { get; set; }

    void UpdateContentsForMode()
    {
        m_GameObject_Contents_ModelDetail.SetActive(Mode == ModeT.ModelDetail);
        m_GameObject_Contents_Home.SetActive(Mode == ModeT.Home);
    }

    /// <summary>
    /// Before the object is destroyed, opens an empty model when there is no tab bar or no opened
    /// file, unless the caller passes false.
    /// </summary>
    public void HandleClose(bool createNewModelIfNecessary = true)
    {
        if (createNewModelIfNecessary)
        {
            if (Tabbar.Current == null || TabbarManager.Instance.OpenedLDrawFileList.Count == 0)
            {
                BLStudio.Instance.newEmptyModel();
            }
        }

        GameObject.Destroy(this.gameObject);
    }

    void InitComponents()
    {
        var version = LocalRepository.Instance.getVersionInfo();
        // Shows "vnull" when no version info is available.
        var versionString = "v" + (version != null ? version.version.ToStringForDisplay() : "null");
        m_VersionLabel.text = versionString;

        UpdateContentsForMode();
    }

    void InitEventHandler()
    {
        EventDelegate.Add(m_Button_Close.onClick, delegate()
        {
            HandleClose();
        });
    }

    void Start()
    {
        Current = this;
        InitEventHandler();
        InitComponents();
    }

    void OnDestroy()
    {
        Current = null;
    }
}
