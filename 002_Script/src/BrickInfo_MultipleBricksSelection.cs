/*
 * Shows a summary for a selection of several parts: count, total price when every part has one,
 * and size. It also wires buttons to create a submodel, replace all, make a mirrored copy and
 * merge into a submodel. changeInfo builds the count through getInfo, then sums prices; the merge
 * button shows only when exactly one selected part is a user-level submodel. OnClickMerge takes
 * that submodel out of the selection, moves the remaining selected parts into it through the
 * submodel service, then reselects only the submodel. Dependencies arrive by Zenject method
 * injection.
 */
using System.Linq;
using UnityEngine;
using Script.Services;
using Script.UndoRedo;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Zenject;

public class BrickInfo_MultipleBricksSelection : MonoBehaviour
{

    [SerializeField] private UIButton _mergeButton;

    private string strBricksInfo = "";
    /// <summary>
    /// Number of distinct parent steps among the selected parts, computed by getInfo.
    /// </summary>
    private string strStepCount = "";

    public UIButton btnCreateIntoSubmodel;
    public UIButton btnMirroredCopy;
    public UIButton btnReplaceAll;
    public UILabel labelBricksInfo;

    // Zenject dependency
    private ISubmodelService _submodelService;
    private IColorLibrary _colorLibrary;
    private Preferences _preferences;

    [Inject]
    public void Init(
        IColorLibrary colorLibrary,
        ISubmodelService submodelService,
        Preferences preferences)
    {
        _colorLibrary = colorLibrary;
        _submodelService = submodelService;
        _preferences = preferences;
    }

    private void initEventHandler()
    {
        EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel); // add callback 

        EventDelegate.Add(btnReplaceAll.onClick, () =>
        {
            BuildingPalettePanel.Current.ShowReplaceMode();
        });

        EventDelegate.Add(btnMirroredCopy.onClick, () =>
        {
            CopyNPasteManager.Instance.mirroredPaste();
        });

        EventDelegate.Add(_mergeButton.onClick, OnClickMerge);
    }


    // Use this for initialization
    private void Awake()
    {
        initEventHandler();
    }
    public void changeInfo()
    {
        if (labelBricksInfo != null)
        {
            getInfo();
            strBricksInfo += " Parts selected";


            // calculate price
            BrickPriceInfo priceInfo;
            // -1 means "no total". It is set when any part lacks price info or has a price of zero
            // or less, and the loop stops at that part; with an empty selection it also stays -1.
            double price = -1;
            double priceCode = 0;
            int BLColorId;
            foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
            {
                priceInfo = null;
                BLColorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                // Submodels and non-catalog items leave priceInfo null, so a single such part
                // suppresses the whole total.
                if (part.Model.IsUserLevelSubModel == false && part.Model.IsBLItem)
                    priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(part.Model.ModelName, BLColorId);
                if (priceInfo == null)
                {
                    price = -1;
                    break;
                }

                price = priceInfo.GetPriceWithConfig(_preferences.BLStudioConfig);
                if (price <= 0)
                {
                    price = -1;
                    break;
                }
                priceCode += price;
            }

            var defaultCurrency = Preferences.Instance.BLStudioConfig.DefaultCurrency;


            // The sum is multiplied by the default currency's exchange rate; e.g. prices 0.1 and
            // 0.25 with rate 2 show "Price: 0.7".
            if (price >= 0)
                strBricksInfo += "    Price: " + string.Format("{0:0.###}", priceCode * defaultCurrency.exRate) + " " + defaultCurrency.code;

            var bound = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
            strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (bound.x - 0.1f) / 10f, (bound.y - 0.1f) / 10f, (bound.z - 0.1f) / 10f);



            labelBricksInfo.text = strBricksInfo;


        }

        // Counts user-level submodels across the whole selection; merge is offered only when there
        // is exactly one.
        _mergeButton.gameObject.SetActive(SelectionManager.Instance.SelectingList.Count(p => p.Model.IsUserLevelSubModel) == 1);
    }

    private void getInfo()
    {
        // With one part or none, the strings keep their previous values and are still shown.
        if (SelectionManager.Instance.SelectingList.Count <= 1)
            return;

        strBricksInfo = SelectionManager.Instance.SelectingList.Count.ToString();
        System.Collections.Generic.List<LDrawStep> stepList = new System.Collections.Generic.List<LDrawStep>();

        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            if (!stepList.Contains(part.ParentStep))
            {
                stepList.Add(part.ParentStep);
            }

        }

        strStepCount = stepList.Count.ToString();
    }

    private void OnClickSubmodel()
    {
        Debug.Log("MAKE a Submodel from selected bricks!!");
        BLStudioWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
    }

    private void OnClickMerge()
    {
        // Picks the first user-level submodel in the selection and returns if there is none.
        var headerSubmodel = SelectionManager.Instance.SelectingList.FirstOrDefault(p => p.Model.IsUserLevelSubModel);
        if (headerSubmodel == null)
            return;

        // Removed first so the list built below holds only the parts to move, not the target
        // itself.
        SelectionManager.Instance.removeFromSelection(headerSubmodel, false);
        // The list is copied from the selection before clearSelection empties it.
        _submodelService.MovePartsIntoSubmodelWithDialog(
            new System.Collections.Generic.List<LDrawPart>(SelectionManager.Instance.SelectingList),
            headerSubmodel, UndoType.NewAction);
        // Afterwards only the submodel is selected.
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(headerSubmodel, false);
    }
}
