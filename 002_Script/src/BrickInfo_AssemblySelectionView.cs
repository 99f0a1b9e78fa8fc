/*
 * Shows the part number, description, size and, for catalog items, the price of a single selected
 * part. It also wires the panel's buttons to part-out, search, mirrored copy and catalog lookups.
 * changeInfo calls getInfo, which fills two string fields from the first selected entry, then
 * copies them to the labels. When no price is available yet, getInfo subscribes to the model's
 * price-modified event; the handler only sets a flag, and Update later runs changeInfo again to
 * rebuild the text. The color library arrives through Zenject injection, while the URL opener and
 * external-link service are resolved from the project container in Start.
 */
using UnityEngine;
using Script;
using Script.Services;
using Script.UndoRedo;
using Studio.Application.Services;
using Zenject;

public class BrickInfo_AssemblySelectionView : MonoBehaviour
{
    /// <summary>
    /// Text built by getInfo and shown in labelBrickInfo; it keeps its last value when getInfo
    /// returns early.
    /// </summary>
    private string strBricksInfo = "";
    /// <summary>
    /// Part number shown in labelPartNo; OnClickPartNum also overwrites it with the label's current
    /// text.
    /// </summary>
    private string strBrickPartNo = "";
    public UILabel labelPartNo;
    public UILabel labelBrickInfo;
    public UIButton btnPartsOutSubmodel;
    public UIButton buttonSearchAlternatives;
    public UIButton buttonSearchCompatibles;
    public UIButton btnMirroredCopy;

    /// <summary>
    /// Set by handleMetaInfoModified and cleared by Update, so a price change causes at most one
    /// rebuild per frame.
    /// </summary>
    private bool m_isNeedToUpdate;

    // Zenject Config
    private IURLOpener _urlOpener;
    private IExternalLinksService _externalLinksService;
    private IColorLibrary _colorLibrary;

    /// <summary>
    /// Zenject method injection; only the color library arrives this way, and the other two
    /// services are resolved in Start.
    /// </summary>
    [Inject]
    public void Init(IColorLibrary colorLibrary)
    {
        _colorLibrary = colorLibrary;
    }

    private void initEventHandler()
    {
        EventDelegate.Add(btnPartsOutSubmodel.onClick, OnClickPartsOutSubmodel); // add callback 

        if (labelPartNo != null)
        {
            // Expects the label to carry a UIEventListener; clicking the part number opens a
            // catalog or search page.
            labelPartNo.GetComponent<UIEventListener>().onClick += OnClickPartNum;
        }

        EventDelegate.Add(buttonSearchAlternatives.onClick, () =>
        {
            if (SearchBox.Current != null)
            {
                SearchBox.Current.SearchAlternatives();
            }
        });
        EventDelegate.Add(buttonSearchCompatibles.onClick, () =>
        {
            // Builds a query of the form =compatible("name") from the model name of the first
            // selected part.
            SearchBox.Current.Search("=compatible(\"" + SelectionManager.Instance.SelectingList[0].Model.ModelName + "\")");
        });
        EventDelegate.Add(btnMirroredCopy.onClick, () =>
        {
            CopyNPasteManager.Instance.mirroredPaste();
        });
    }

    private void OnClickPartNum(GameObject obj)
    {
        if (labelPartNo == null)
            return;

        strBrickPartNo = labelPartNo.text;
        string url = null;
        // Example: a label text of "3001.dat" gives catalogURL + "?P=3001#T=A".
        if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL,
                out var catalogURL))
        {
            url = catalogURL + "?P=" + strBrickPartNo.Replace(".dat", "") + "#T=A";
        }
        // When the first selected part's PartName equals the label text and a search link exists,
        // the search URL replaces the catalog URL.
        if (SelectionManager.Instance.SelectingList[0].PartName == strBrickPartNo && _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Search,
                out var searchURL))
        {
            url = searchURL + "?q=" + strBrickPartNo.Replace(".dat", "") + "#T=A";
        }

        // If neither link is configured, url stays null and nothing opens.
        if (!string.IsNullOrEmpty(url))
        {
            _urlOpener.OpenURL(url);
        }
    }

    private void Awake()
    {
        initEventHandler();
    }
    private void Start()
    {
        // Resolved here rather than in Init, so these two services are set only once Start has
        // run.
        _urlOpener = ProjectContext.Instance.Container.Resolve<IURLOpener>();
        _externalLinksService = ProjectContext.Instance.Container.Resolve<IExternalLinksService>();
    }

    /// <summary>
    /// Refreshes both labels from getInfo; nothing changes unless labelBrickInfo is assigned.
    /// </summary>
    public void changeInfo()
    {
        var hlEp = SelectionManager.Instance.HeaderBrick;
        if (labelBrickInfo != null)
        {
            getInfo();
            if (labelPartNo != null)
                labelPartNo.text = strBrickPartNo;
            if (labelBrickInfo != null)
                labelBrickInfo.text = strBricksInfo;
        }
    }

    private void getInfo()
    {
        // With other than exactly one selected part, both strings keep their previous values.
        if (SelectionManager.Instance.SelectingList.Count != 1)
            return;

        var selectedPart = SelectionManager.Instance.SelectingList[0];
        strBrickPartNo = selectedPart.Model.ModelName;
        strBricksInfo = selectedPart.Model.Description;
        // Extents are half the size of the selection's bounding box.
        var bound = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;

        // Non-catalog items get only the size suffix and no price.
        if (!selectedPart.Model.IsBLItem)
        {
            // Each extent minus 0.1, divided by 10, shown with at most one decimal in x, z, y
            // order; e.g. extents (20.1, 12.1, 40.1) print "Size: 2 x 4 x 1.2 in Stud".
            strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (bound.x - 0.1f) / 10f, (bound.y - 0.1f) / 10f, (bound.z - 0.1f) / 10f);
            return;
        }

        // The part's stored color code is converted to the catalog color id before the price
        // lookup.
        int BLColorId = _colorLibrary.GetBLColorIdFromLDrawId(selectedPart.ColorCode);
        var priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(selectedPart.Model.ModelName, BLColorId);

        // Stays 0 when no price info exists; it is read only when priceInfo is present.
        double priceByCode = 0;
        if (priceInfo != null)
        {
            priceByCode = priceInfo.GetPriceWithConfig(Preferences.Instance.BLStudioConfig);
        }

        var defaultCurrency = Preferences.Instance.BLStudioConfig.DefaultCurrency;
        if (priceInfo != null)
        {
            if (priceByCode >= 0)
            {
                // Up to three decimals, e.g. 0.12345 shows as "0.123", followed by the default
                // currency code; a negative price appends nothing.
                strBricksInfo += "    Price: " + string.Format("{0:0.###}", priceByCode) + " " + defaultCurrency.code;
            }
        }
        else
        {
            // Without price info, "Updating..." appears only if color info exists for this model
            // and color; in either case the handler is registered so a later price change triggers
            // a refresh.
            if (BLBrickMetaInfoManager.Instance.GetColorInfo(selectedPart.Model.ModelName, BLColorId) != null)
            {
                strBricksInfo += "    Price: Updating...";
            }

            EventDelegate.Add(selectedPart.Model.onPriceInfoModified,
                handleMetaInfoModified);

        }

        // The size comes last, after any price text.
        strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (bound.x - 0.1f) / 10f, (bound.y - 0.1f) / 10f, (bound.z - 0.1f) / 10f);
    }

    private void handleMetaInfoModified()
    {
        // Only raises the flag; the rebuild itself happens in Update.
        m_isNeedToUpdate = true;
    }

    private void OnClickPartsOutSubmodel()
    {
        // The first selected part is treated as the submodel; the Shift key state is passed as the
        // third argument.
        var submodel = SelectionManager.Instance.SelectingList[0];
        BLStudioWrapper.Instance.partsOutSubmodel(submodel, true, KeyboardShortCutManager.IsShift, true);
    }

    private void Update()
    {
        if (m_isNeedToUpdate)
        {
            m_isNeedToUpdate = false;
            changeInfo();
        }
    }
}
