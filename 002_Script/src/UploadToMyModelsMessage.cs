/*
 * Confirms a finished upload and offers to open the model's edit page. Instantiate keeps one
 * window at a time: it returns the existing instance while current is set, and otherwise loads the
 * prefab, places it under the overlay panel and keeps dragging inside the root panel. Initialize
 * sets the message text, which resizes the window, and the URL that OnGoView opens. Start binds
 * the Okay and Close controls and resolves the URL opener from the project container. Start and
 * OnDestroy add and remove the "PopUpDialog" filter tag and the overlay shadow as a pair.
 */
using Script.Services;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

public class UploadToMyModelsMessage : MonoBehaviour
{
    public delegate void VoidDelegate();
    public VoidDelegate onGoView;

    private UILabel label;
    private UIButton goViewButton;
    private UIButton dismissButton;
    private IURLOpener _urlOpener;

    public static UploadToMyModelsMessage current;
    /// <summary>
    /// A second call while a window is open returns that same window unchanged.
    /// </summary>
    public static UploadToMyModelsMessage Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        var original = Resources.Load("UI Elements/UploadToMyBaseplateMessage");
        var newGameObject = (GameObject)Instantiate(original);
        var uploadWindow = newGameObject.GetComponent<UploadToMyModelsMessage>();

        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
        {
            newGameObject.transform.SetParent(gameObjectForOverlay.transform);
        }

        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;

        var uiDragObject = newGameObject.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = newGameObject.GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = uploadWindow;
        return uploadWindow;
    }

    /// <summary>
    /// Initialize can run before Start, so the label is looked up here on first use.
    /// </summary>
    private string ModelName
    {
        set
        {
            if (label == null)
            {
                getComponents();
            }

            label.text = "\"" + value + "\" was successfully uploaded to My Studio.";

            adjustHeight();
        }
    }

    private string EditModelURL { get; set; }

    public void Initialize(string modelName, string editModelURL)
    {
        ModelName = modelName;
        EditModelURL = editModelURL;
    }

    /// <summary>
    /// Uses the same sizing as the update window, 45 characters per line and 14 units per line, but
    /// without the extra 10. A 100-character message gives 3 lines and a height of 162.
    /// </summary>
    private void adjustHeight()
    {
        var msgLabel = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();

        msgLabel.maxLineCount = (int)Mathf.Ceil(msgLabel.text.Length / 45f);
        msgLabel.bottomAnchor.absolute = -60 - (msgLabel.maxLineCount * 14);

        this.GetComponent<UIWidget>().height = 120 + (msgLabel.maxLineCount * 14);
        SendMessage("UpdateAnchors");
    }

    /// <summary>
    /// EditModelURL must be set through Initialize before this button is pressed.
    /// </summary>
    private void OnGoView()
    {
        _urlOpener.OpenURL(EditModelURL);
        Destroy(gameObject);
    }

    private void OnDismiss()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        // Clearing current lets the next Instantiate create a fresh window.
        current = null;
        PanelForOverlay.HideShadow();
    }

    private void getComponents()
    {
        var panelTransform = transform.Find("Panel");
        label = panelTransform.Find("Msg").GetComponent<UILabel>();
        goViewButton = panelTransform.Find("Okay").GetComponent<UIButton>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(goViewButton.onClick, this.OnGoView);

        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) =>
        {
            OnDismiss();
        };
    }

    private void Start()
    {
        getComponents();
        initEventHandler();
        // OnGoView uses this opener, which is taken from the project-wide container.
        _urlOpener = ProjectContext.Instance.Container.Resolve<IURLOpener>();
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }
}
