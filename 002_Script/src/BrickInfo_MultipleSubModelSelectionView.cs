/*
 * Summarizes a multi-part selection that includes submodels. It shows the total brick count with
 * submodel contents expanded, the count of loose bricks, and one row per selected submodel with
 * its name and brick count. changeInfo runs getInfo, which calls newcountBrick to refill the
 * submodel lists and the step dictionary. It then destroys the old rows and instantiates new ones
 * from a Resources prefab. newcountBrickInSubmodel recurses through nested user-level submodels,
 * so counts include plain parts at any depth, and the scrollbar shows only when the rows' total
 * height exceeds the scroll view panel.
 */
using System.Linq;
using UnityEngine;

public class BrickInfo_MultipleSubModelSelectionView : MonoBehaviour
{
    /// <summary>
    /// Result of newcountBrick: allCnt counts plain parts including those inside submodels, and
    /// singleBrickCnt counts selected parts that are not submodels.
    /// </summary>
    class BrickCount
    {
        public int allCnt;
        public int singleBrickCnt;
    }

    private string strBricksInfo = "";
    private string strBrickCount = "";
    /// <summary>
    /// This and listSubmodelName are parallel lists in selection order; instantiateModelInfoPrefab
    /// reads both with the same index.
    /// </summary>
    private System.Collections.Generic.List<int> listBrickCntInsubModel = new System.Collections.Generic.List<int>();
    private System.Collections.Generic.List<string> listSubmodelName = new System.Collections.Generic.List<string>();

    /// <summary>
    /// Selected parts grouped by parent step; OnClickCreateSubmodel acts only when it has entries.
    /// </summary>
    private System.Collections.Generic.Dictionary<LDrawStep, System.Collections.Generic.List<LDrawPart>> dictSelectedStep =
        new System.Collections.Generic.Dictionary<LDrawStep, System.Collections.Generic.List<LDrawPart>>();

    private UILabel labelBricksInfo;
    private UILabel labelBrickCount;
    private UIButton btnCreateSubmodel;
    /// <summary>
    /// Selected parts minus loose bricks, which is the number of submodel rows to create.
    /// </summary>
    private int subModelCnt;

    private GameObject goScrollbar;

    private void getComponents()
    {
        // Expects children named BricksInfo, BrickCount, CreateIntoSubmodel and Scrollbar; a
        // missing one throws a null reference in Awake.
        labelBricksInfo = transform.Find("BricksInfo").GetComponent<UILabel>();
        labelBrickCount = transform.Find("BrickCount").GetComponent<UILabel>();
        btnCreateSubmodel = transform.Find("CreateIntoSubmodel").GetComponent<UIButton>();
        goScrollbar = transform.Find("Scrollbar").gameObject;
    }


    private void initEventHandler()
    {
        EventDelegate.Add(btnCreateSubmodel.onClick, OnClickCreateSubmodel); // add callback 
    }

    private void Awake()
    {
        getComponents();
        initEventHandler();
    }

    public void changeInfo()
    {
        if (labelBricksInfo != null)
        {
            getInfo();

            // Old rows are removed before new ones are added, so rows do not pile up across
            // refreshes.
            destroyAllModelInfo();
            instantiateModelInfoPrefab();

            labelBricksInfo.text = strBricksInfo + " Bricks Selected";
            labelBrickCount.text = "+ " + strBrickCount + " bricks.";

            // Lays out the rebuilt rows in the flow layout.
            transform.Find("ScrollView").Find("flowLayout").GetComponent<UIFlow>().Reposition();


        }
    }

    private void getInfo()
    {
        // With one part or none, counts and lists keep their previous values, and changeInfo still
        // rebuilds the rows from them.
        if (SelectionManager.Instance.SelectingList.Count > 1)
        {
            BrickCount count = new BrickCount();
            subModelCnt = 0;

            count = newcountBrick(SelectionManager.Instance.SelectingList);
            strBrickCount = count.singleBrickCnt.ToString();

            strBricksInfo = count.allCnt.ToString();

            // Example: 5 selected parts of which 3 are loose bricks gives 2 submodel rows.
            subModelCnt = SelectionManager.Instance.SelectingList.Count - count.singleBrickCnt;
        }
    }

    private BrickCount newcountBrick(System.Collections.Generic.List<LDrawPart> listParts)
    {
        System.Collections.Generic.List<LDrawPart> listCounted = new System.Collections.Generic.List<LDrawPart>();
        BrickCount count = new BrickCount();
        // New collections on every call, so each refresh starts empty.
        listBrickCntInsubModel = new System.Collections.Generic.List<int>();
        listSubmodelName = new System.Collections.Generic.List<string>();
        dictSelectedStep = new System.Collections.Generic.Dictionary<LDrawStep, System.Collections.Generic.List<LDrawPart>>();

        foreach (var part in listParts)
        {
            System.Collections.Generic.List<LDrawPart> listInSubmodel = new System.Collections.Generic.List<LDrawPart>();

            if (part.Model.IsUserLevelSubModel)
            {
                listSubmodelName.Add(part.Model.FileName);

                listInSubmodel = newcountBrickInSubmodel(part);
                listBrickCntInsubModel.Add(listInSubmodel.Count);
            }
            else
            {
                listCounted.Add(part);
                count.singleBrickCnt++;
            }


            // For a loose brick listInSubmodel stays empty, so this adds only submodel contents.
            if (listInSubmodel.Count > 0)
            {
                foreach (var inSubpart in listInSubmodel)
                {
                    listCounted.Add(inSubpart);
                }
            }

            // Every selected part, submodel or not, is recorded under its parent step.
            createDictSelectedStep(part);
        }
        // Example: 2 loose bricks plus a submodel holding 4 plain parts gives allCnt 6 and
        // singleBrickCnt 2.
        count.allCnt = listCounted.Count;
        return count;
    }

    private System.Collections.Generic.List<LDrawPart> newcountBrickInSubmodel(LDrawPart part)
    {
        System.Collections.Generic.List<LDrawPart> listCounted = new System.Collections.Generic.List<LDrawPart>();
        System.Collections.Generic.List<LDrawStep> stepList = new System.Collections.Generic.List<LDrawStep>();
        // Distinct steps only, so a step listed twice is not counted twice.
        for (int i = 0; i < part.Model.Steps.Count; i++)
        {
            if (!stepList.Contains(part.Model.Steps[i]))
            {
                stepList.Add(part.Model.Steps[i]);
            }
        }

        // Non-part primitives are skipped, and nested submodels are expanded recursively instead
        // of being counted themselves.
        foreach (var prim in stepList.SelectMany(step => step.SubPrimitives))
        {
            if (prim is LDrawPart)
            {
                var _part = prim as LDrawPart;
                System.Collections.Generic.List<LDrawPart> listInSubmodel = new System.Collections.Generic.List<LDrawPart>();

                if (_part.Model.IsUserLevelSubModel)
                {
                    listInSubmodel = newcountBrickInSubmodel(_part);
                }
                else
                {
                    listCounted.Add(_part);
                }


                if (listInSubmodel.Count > 0)
                {
                    foreach (var inSubpart in listInSubmodel)
                    {
                        listCounted.Add(inSubpart);
                    }
                }
            }
        }
        return listCounted;
    }

    private void createDictSelectedStep(LDrawPart part)
    {
        if (!dictSelectedStep.ContainsKey(part.ParentStep))
        {
            System.Collections.Generic.List<LDrawPart> listPart = new System.Collections.Generic.List<LDrawPart>();
            listPart.Add(part);
            dictSelectedStep.Add(part.ParentStep, listPart);
        }
        else
        {
            // Appends to the list already stored for that step; the reassignment stores the same
            // list reference.
            System.Collections.Generic.List<LDrawPart> listPart = new System.Collections.Generic.List<LDrawPart>();
            listPart = dictSelectedStep[part.ParentStep];
            listPart.Add(part);
            dictSelectedStep[part.ParentStep] = listPart;
        }
    }

    private void destroyAllModelInfo()
    {

        if (transform.Find("ScrollView").Find("flowLayout").childCount > 0)
        {
            int num = transform.Find("ScrollView").Find("flowLayout").childCount;
            for (int i = 0; i < num; i++)
            {
                // DestroyImmediate removes the child at once, so index 0 always points at the next
                // remaining row.
                DestroyImmediate(transform.Find("ScrollView").Find("flowLayout").GetChild(0).gameObject);
            }
        }

    }

    private void instantiateModelInfoPrefab()
    {
        int defaultHeightOfItem = 20;
        Transform trsScrollView = transform.Find("ScrollView");

        for (int idxOfitem = 0; idxOfitem < subModelCnt; idxOfitem++)
        {
            // Loads the row prefab from Resources on each iteration.
            var goPrefab = (GameObject)(Instantiate(Resources.Load("UI Elements/BrickInfo/ModelInfoItem")));
            goPrefab.transform.SetParent(trsScrollView.Find("flowLayout"));
            goPrefab.transform.localScale = new Vector3(1, 1, 1);
            goPrefab.transform.localPosition = new Vector3(0, 0, 0);

            goPrefab.transform.Find("LabelForSubmodelName").GetComponent<UILabel>().text = listSubmodelName[idxOfitem]+" ("+ listBrickCntInsubModel[idxOfitem] +")";
            // After anchoring, the top and bottom anchor targets are cleared, so the row keeps the
            // fixed height set below while its sides follow the scroll view.
            goPrefab.transform.GetComponent<UIWidget>().SetAnchor(transform.Find("ScrollView").gameObject, 0, -8, 0, 8);
            goPrefab.transform.GetComponent<UIWidget>().updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
            goPrefab.transform.GetComponent<UIWidget>().bottomAnchor.target = null;
            goPrefab.transform.GetComponent<UIWidget>().topAnchor.target = null;
            goPrefab.transform.GetComponent<UIWidget>().height = defaultHeightOfItem;
        }

        setActiveScrollBar(trsScrollView, subModelCnt, defaultHeightOfItem);
    }

    private void setActiveScrollBar(Transform trsScrollView, int itemCnt, int heightOfItem)
    {
        if (goScrollbar == null)
            return;
        if (trsScrollView == null)
            return;
        // Zero rows or zero height leaves the scrollbar in its current state.
        if (heightOfItem == 0 || itemCnt == 0)
            return;

        // Example: 6 rows of height 20 give 120, which in a 100-high panel turns the scrollbar on.
        int heightOfItems = heightOfItem * itemCnt;
        float heightOfScrollView = trsScrollView.GetComponent<UIPanel>().height;

        if (heightOfItems > heightOfScrollView)
        {
            goScrollbar.SetActive(true);
        }
        else
        {
            goScrollbar.SetActive(false);
        }
    }

    private void OnClickCreateSubmodel()
    {
        // Creates the submodel only when the last getInfo recorded at least one part.
        if (dictSelectedStep.Count > 0)
        {
            BLStudioWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }
}
