/*
 * Holds one parsed LDraw model or submodel (its header fields and an ordered list of LDrawStep
 * objects) and turns it into Unity meshes, bounds and text. Text comes in through initWithLines:
 * it strips an MPD "0 FILE" wrapper, reads header lines with parseHeaderFromLines, then cuts the
 * remaining lines into steps. Text goes back out through writeToBuilder and writeModelToBuilder.
 * optimize flattens a leaf model and its non-submodel children into flat vertex and index arrays,
 * moving data into extra "divided" models whenever a buffer would pass its cap; the MeshFor
 * properties build Mesh objects from those arrays on first use. Loading is checked as a chain,
 * IsFullyLoaded then IsFullyLoadedWithPhysicalInfo then IsFullyLoadedWithMetaInfo, and each stops
 * rechecking once it has seen true. Cached part lists, bounds and brick counts are dropped by
 * notifyModified, and parts that use the model subscribe so that renames and removed flags reach
 * them.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Script;
using Script.Jobs;
using Script.LDrawFiles;
using Script.Physics;
using Script.Profiling;
using Script.Services;
using Studio.Application.Services;
using Unity.Profiling;

public partial class LDrawModel : System.IDisposable
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Vertex ceiling used by collectFacesAndLines when it checks whether a whole child part's
    /// arrays still fit into the current buffers. It is 5000 below MaxVertexCountForArray, so a
    /// child that passes this check lands well inside the allocated arrays.
    /// </summary>
    public const int MaxVertexCount = 60000;
    /// <summary>
    /// Hard cap for the flat geometry arrays. collectFacesAndLines allocates each array at most
    /// this long, and it splits off a divided part before a single line, triangle or quad would
    /// push a running count past the cap. Unity meshes default to 16-bit indices, which address at
    /// most 65535 vertices, so the cap keeps every resulting Mesh inside that range.
    /// </summary>
    public const int MaxVertexCountForArray = 65000;
    /// <summary>
    /// Passed to MergeVerticesJob as MergeDotThreshold in optimize_meshSmooth to compare vertex
    /// normals. A dot product of 0.895 between unit normals corresponds to an angle of roughly 26.5
    /// degrees.
    /// </summary>
    public const float VECTOR_MERGE_DOT_VALUE = 0.895f;
    public static long t;

    public List<Studio.Connectivity.IConnectivity> ControlPointConnForFlexiblePart;
    /// <summary>
    /// Control point data for flexible parts. Positions come from FlexibleBrickControlPoint header
    /// lines, one per line in file order. The locked set holds indices into that list, read from
    /// the comma-separated FlexibleBrickLockedControlPoint line. The unit length stays -1 until a
    /// FlexibleBrickControlPointUnitLength line parses, and it is set back to -1 if that line fails
    /// to parse.
    /// </summary>
    public List<Vector3> ControlPointPositionForFlexiblePart;
    public readonly HashSet<int> LockedControlPointIndexSet = new HashSet<int>();
    public float ControlPointUnitLength = -1;
    /// <summary>
    /// When true, the next optimize takes the optimize_meshSmooth path even if the library mode is
    /// below 3, although an Atlas still takes precedence. Each optimize path sets it back to false
    /// when it completes, so it affects one optimization only.
    /// </summary>
    public bool forcedMeshSmooth = false;

    /// <summary>
    /// Eight corners of cachedBounds, rebuilt together with it by calculateInitialBound and
    /// updateBounds. getBounds transforms these corners instead of rescanning geometry. Corners 0
    /// to 3 lie on the minimum-y face and corners 4 to 7 on the maximum-y face, both going round x
    /// and z in the same order.
    /// </summary>
    Vector3[] boundsVertices = null;
    Bounds cachedBounds;
    /// <summary>
    /// Lazily built part lists, where null means not built yet. notifyModified sets each one back
    /// to null, and the properties below rebuild them on the next read.
    /// </summary>
    List<LDrawPart> cachedRecursiveSubPartInUserLevelSubModelList = null;
    HashSet<LDrawPart> cachedRecursiveSubPartInUserLevelSubModelSet = null;
    List<LDrawPart> cachedRecursiveSubPartList = null;
    HashSet<LDrawPart> cachedRecursiveSubPartSet = null;
    List<LDrawPart> cachedSubLDrawPartList = null;
    string description;
    string descriptionLowerCase = null;
    string fileName;
    /// <summary>
    /// Lower-case copy of fileName, updated at every assignment to fileName in this class. It is
    /// the key for PartInfo lookups and for the rename dictionary in writeToBuilder.
    /// </summary>
    string fileNameLower;
    /// <summary>
    /// Absolute index, in the parsed line array, of the first line after the header; -1 until
    /// parseHeaderFromLines has run. Once it is set, later parseHeaderFromLines calls return it
    /// without reading any lines.
    /// </summary>
    int firstNonHeaderIndex = -1;
    /// <summary>
    /// Set on the models CreateDividingPart builds to hold geometry that overflowed a parent's
    /// buffers. The optimize paths rename the parts holding such models, and calculateInitialBound
    /// folds their transformed vertices into the parent's bounds.
    /// </summary>
    public bool isDividedModel = false;
    /// <summary>
    /// Cached results of the three loading checks. The properties below skip their work only when
    /// the stored value is true.
    /// </summary>
    bool isFullyLoaded = false;
    bool isFullyLoadedWithMetaInfo = false;
    bool isFullyLoadedWithPhysicalInfo = false;
    /// <summary>
    /// Set by updateBounds when the computed box has zero size and copied by the copying
    /// constructor. writeToBuilder then writes the FILE line with modelName unless a rename
    /// applies.
    /// </summary>
    public bool isNullModel = false;
    public bool isOptimized = false;
    public bool isSubModel = false;
    public bool IsRedData = false;
    /// <summary>
    /// While false, the next Bounds, getBoundVertices or getBounds call reruns updateBounds.
    /// notifyModified clears it, and calculateInitialBound, updateBounds and OverrideBounds set it.
    /// </summary>
    bool isValidBounds = false;
    /// <summary>
    /// Model name from the Name: header as read, before any replacement by an item number, with
    /// backslashes turned into forward slashes. AdjustStudColor matches against its last path
    /// segment.
    /// </summary>
    public string ldrawModelName = null;
    /// <summary>
    /// Flat geometry produced by optimize. Face arrays hold triangles with color code 16, which
    /// take the referencing part's color; coloredface arrays hold the rest, and
    /// m_colorArray_coloredface gives one color code per vertex. Index arrays list triangles as
    /// index triples into their vertex array, while edge arrays list line segments as index pairs.
    /// In the mesh-smooth path the m_uvArray arrays receive the vertex normals.
    /// </summary>
    public int[] m_colorArray_coloredface;
    public int[] m_indexArray_coloredface;
    public int[] m_indexArray_edge;
    public int[] m_indexArray_face;
    bool m_IsCustomModelInIO;
    string m_originalFileName;
    Studio.DataModel.Info.PartInfo m_partInfo;
    public Vector2[] m_textureUVArray_face;
    public Vector3[] m_uvArray_coloredface;
    public Vector3[] m_uvArray_face;
    public Vector3[] m_vertexArray_coloredface;
    public Vector3[] m_vertexArray_edge;
    public Vector3[] m_vertexArray_face;
    public Mesh meshForCollider;
    public Mesh meshForColoredFace;
    public Mesh meshForEdge;
    public Mesh meshForFace;
    string modelName;
    public LDrawPathLibrary.PathType ModelType = LDrawPathLibrary.PathType.Parts;
    /// <summary>
    /// Listener lists run through EventDelegate.Execute. NotifyMetaInfoModified clears
    /// onMetaInfoModified and onPriceInfoModified after running them, so entries there fire once.
    /// No code in this class removes entries from the other lists.
    /// </summary>
    public List<EventDelegate> onMeshModified = new List<EventDelegate>();
    public List<EventDelegate> onMetaInfoModified = new List<EventDelegate>();
    public List<EventDelegate> onModelModified = new List<EventDelegate>();
    public List<EventDelegate> onModelRenamed = new List<EventDelegate>();
    public List<EventDelegate> onPriceInfoModified = new List<EventDelegate>();
    public List<EventDelegate> onStepIndexModified = new List<EventDelegate>();
    /// <summary>
    /// Lower-case copy of m_originalFileName, kept current by the OriginalFilename setter; null
    /// when the original filename is null.
    /// </summary>
    private string originalFileNameLower;
    /// <summary>
    /// Steps in model order. UpdateStepIndex numbers them by their position in this list.
    /// </summary>
    List<LDrawStep> steps = null;
    /// <summary>
    /// Set by the copying constructor, for flexed flexible bricks, to the child part whose model
    /// holds the generated mesh.
    /// </summary>
    public LDrawPart SubPartForFlexibleMesh;
    /// <summary>
    /// Filled during optimize. It holds the divided parts created for overflowing geometry, plus
    /// child parts whose models already had meshes and so were not merged. Each optimize path
    /// replaces it with a fresh list before collecting, and CreateDividingPart needs it to be
    /// non-null.
    /// </summary>
    public List<LDrawPart> subPartsForDividingVertex;
    /// <summary>
    /// Passed to ModelLibrary lookups and copied to parsed steps. When it is set, the optimize
    /// paths also register divided parts in the LOD1 library.
    /// </summary>
    public bool useLOD1 = false;

    /// <summary>
    /// Starts as an empty, unparsed model that is not a submodel, with fileName, modelName,
    /// ModelNameWOExt and description all set to "Untitled Model". Parsing may overwrite each of
    /// them.
    /// </summary>
    public LDrawModel()
    {
        steps = new List<LDrawStep>();
        isOptimized = false;
        IsSubModel = false;
        fileName = ModelNameWOExt = modelName = description = "Untitled Model";
        fileNameLower = fileName.ToLower();
    }

    /// <summary>
    /// It is used for deep cloning.
    /// The data held by the cloned model will be totally separated from the original one.
    /// </summary>
    /// <param name="targetFile">
    /// If original is a submodel, 'targetFile' will be the target parent submodel.
    /// Otherwise, it will be used as a target load file.
    /// If it is null, it applies the load file in 'LoadedFileService.Instance'.
    /// </param>
    /// <param name="original"></param>
    public LDrawModel(LDrawFile targetFile, LDrawModel original, bool makeANewModel = false, bool registerToLoadedFile = true) : this()
    {
        // With no target file, the clone goes into the currently loaded file, and that file also
        // supplies the new names below.
        if (targetFile == null)
        {
            targetFile = LoadedFileService.Instance.LoadedFile;
        }
        // Without an OriginalFilename, both fileName and modelName are passed through the target
        // file's NewSubModelName. With one, fileName is derived from the original filename and
        // modelName is kept as it is.
        if (string.IsNullOrEmpty(original.OriginalFilename))
        {
            fileName = targetFile.NewSubModelName(original.fileName);
            fileNameLower = fileName.ToLower();
            modelName = targetFile.NewSubModelName(original.modelName);
        }
        else
        {
            fileName = targetFile.NewSubModelName(original.OriginalFilename);
            fileNameLower = fileName.ToLower();
            modelName = original.modelName;
        }

        // Header fields and state are carried over. PartInfo is copied as the same reference. The
        // loading flags and cached bounds are copied too, so the clone does not repeat those
        // checks.
        CustomBLItemNo = original.CustomBLItemNo;
        ModelNameWOExt = modelName.ToLower().Replace(".dat", "");
        description = targetFile.NewSubModelName(original.description);
        Author = original.Author;
        ldrawModelName = original.ldrawModelName;
        isSubModel = original.isSubModel;
        IsCertified = original.IsCertified;
        IsParsed = original.IsParsed;
        isDividedModel = original.isDividedModel;
        isFullyLoaded = original.isFullyLoaded;
        isFullyLoadedWithMetaInfo = original.isFullyLoadedWithMetaInfo;
        isFullyLoadedWithPhysicalInfo = original.isFullyLoadedWithPhysicalInfo;
        isValidBounds = original.isValidBounds;
        cachedBounds = original.cachedBounds;
        PartInfo = original.PartInfo;
        IsBLItem = original.IsBLItem;
        OriginalFilename = original.OriginalFilename;

        // The control point positions go into a new List and the locked indices into this clone's
        // own set, so editing the clone's control points leaves the original's unchanged.
        if (original.ControlPointPositionForFlexiblePart != null)
        {
            this.ControlPointPositionForFlexiblePart = new List<Vector3>(original.ControlPointPositionForFlexiblePart);
        }
        this.ControlPointUnitLength = original.ControlPointUnitLength;
        foreach (var i in original.LockedControlPointIndexSet)
        {
            this.LockedControlPointIndexSet.Add(i);
        }

        IsModelForGeneratedMesh = original.IsModelForGeneratedMesh;
        IsModelForGeneratedString = original.IsModelForGeneratedString;
        IsCustomModelInIO = original.IsCustomModelInIO;
        IsCustomModel = original.IsCustomModel;
        // ConnectivityList and ColliderList are assigned by reference, so the clone and the
        // original share the same list objects.
        ConnectivityList = original.ConnectivityList;
        ColliderList = original.ColliderList;
        ModelType = original.ModelType;
        isNullModel = original.isNullModel;
        // The clone is registered in the target file before its steps are copied. This happens
        // only when the original is saved as a submodel and registration is requested.
        if (original.IsSavedAsSubModel && registerToLoadedFile)
        {
            targetFile.AddSubModel(this, true);
        }

        // Each step is rebuilt through the LDrawStep copying constructor and attached with
        // addStep. addStep sets ParentModel and LastStep and fires onStepIndexModified once per
        // step.
        for (int i = 0; i < original.steps.Count; ++i)
        {
            addStep(new LDrawStep(original.steps[i], makeANewModel, registerToLoadedFile));
        }

        isOptimized = original.isOptimized;
        // Optimized geometry. Generated meshes are duplicated with Instantiate, and IsMeshModified
        // is set so the next writeModelToBuilder regenerates triangle lines from the copy. Other
        // face and collider meshes are shared with the original, and the colored-face and edge
        // meshes are shared in every case.
        if (isOptimized)
        {
            if (IsModelForGeneratedMesh || IsModelForGeneratedString)
            {
                meshForFace = GameObject.Instantiate(original.meshForFace);
                if (original.meshForCollider != null)
                {
                    meshForCollider = GameObject.Instantiate(original.meshForCollider);
                }
                IsMeshModified = true;
            }
            else
            {
                meshForFace = original.meshForFace;
                meshForCollider = original.meshForCollider;
            }
            meshForColoredFace = original.meshForColoredFace;
            meshForEdge = original.meshForEdge;
        }
        useLOD1 = original.useLOD1;
        cachedBounds = original.cachedBounds;

        if (steps.Count != 0)
        {
            LastStep = steps[steps.Count - 1];
        }

        // For a flexed flexible brick, this remembers the child part whose model is a generated
        // mesh; if several match, the last one found wins.
        if (original.IsFlexedFlexibleBrick)
        {
            foreach (LDrawStep s in this.Steps)
            {
                foreach (LDrawPrimitive prim in s.SubPrimitives)
                {
                    if (prim is LDrawPart && ((LDrawPart)prim).Model.IsModelForGeneratedMesh)
                    {
                        var sub = ((LDrawPart)prim);
                        this.SubPartForFlexibleMesh = sub;
                    }
                }
            }
        }
    }

    public IUIDGenerator UIDGeneratorInstance { get; set; }
    public string CustomBLItemNo { get; set; }

    public bool IsCustomModelInIO
    {
        get
        {
            return m_IsCustomModelInIO;
        }
        // Setting true also sets IsCustomModel; setting false leaves IsCustomModel unchanged.
        set
        {
            m_IsCustomModelInIO = value;
            if (value)
            {
                IsCustomModel = true;
            }
        }
    }

    public bool IsCustomModel { get; set; }

    public List<Studio.Connectivity.IConnectivity> ConnectivityList { get; set; }

    public List<Studio.Connectivity.ICollider> ColliderList { get; set; }

    public LDrawTextureAtlas Atlas { get; set; }
    public LDrawStep LastStep { get; set; }

    /// <summary>
    /// For a model that is not a submodel and has no PartInfo yet, reading looks one up by the
    /// lower-case original filename, or by the lower-case file name when there is none. A null
    /// result is not cached, so the lookup repeats on every read until a value is found or
    /// assigned. Submodels only return what was assigned.
    /// </summary>
    public Studio.DataModel.Info.PartInfo PartInfo
    {
        get
        {
            if (!this.isSubModel && m_partInfo == null)
            {
                if (!string.IsNullOrEmpty(originalFileNameLower))
                {
                    m_partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDrawLower(originalFileNameLower);
                }
                else
                {
                    m_partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDrawLower(fileNameLower);
                }
            }
            return m_partInfo;
        }
        set
        {
            m_partInfo = value;
        }
    }

    public bool IsAlternative { get; set; }
    public bool IsBLItem { get; set; }

    public string OriginalFilename
    {
        get
        {
            return m_originalFileName;
        }
        // Setting it also refreshes the lower-case copy used for PartInfo and item-number lookups;
        // a null value gives a null copy.
        set
        {
            m_originalFileName = value;
            originalFileNameLower = m_originalFileName?.ToLower();
        }
    }

    public string OriginalFilenameIfExist
    {
        // Falls back to fileName when the original filename is null or empty.
        get
        {
            if (!string.IsNullOrEmpty(m_originalFileName))
            {
                return m_originalFileName;
            }
            return fileName;
        }
    }

    public bool IsUsingSubBrickControl
    {
        get;
        set;
    }

    public bool IsFlexibleBrick
    {
        // A model without PartInfo never counts as flexible.
        get
        {
            if (PartInfo == null)
            {
                return false;
            }
            return PartInfo.IsFlexible;
        }
    }

    public bool IsFlexedFlexibleBrick
    {
        // A flexible brick that carries an OriginalFilename, such as one whose header had a
        // FlexibleBrick: line or one cloned from such a model. The copying constructor uses this
        // to find the generated-mesh child.
        get
        {
            return IsFlexibleBrick && !string.IsNullOrEmpty(OriginalFilename);
        }
    }

    public bool IsModifiedFlexibleOrAssemblyBrick
    {
        get
        {
            return (IsFlexibleBrick || IsAssembly) && !string.IsNullOrEmpty(OriginalFilename);
        }
    }

    private const string FlexibleBrickHeader = "FlexibleBrick:";
    private const string ModelForGeneratedMeshHeader = "ModelForGeneratedMesh";

    private const string FlexibleBrickControlPointHeader = "FlexibleBrickControlPoint";
    private const string FlexibleBrickLockedControlPointHeader = "FlexibleBrickLockedControlPoint";
    private const string FlexibleBrickControlPointUnitLengthHeader = "FlexibleBrickControlPointUnitLength";

    int m_totalBricks = -1;
    /// <summary>
    /// Returns the cached count when there is one, set either by a NumOfBricks: header line or by
    /// an earlier GetLoadProgress call. Otherwise a model that is not fully loaded, or not rendered
    /// as a submodel, counts as one brick. A loaded submodel asks GetLoadProgress, which also fills
    /// the cache. addStep, removeStep, insertStep and notifyModified reset the cache to -1.
    /// </summary>
    public int TotalBricks
    {
        get
        {
            if (m_totalBricks >= 0)
            {
                return m_totalBricks;
            }
            if (!this.IsFullyLoaded)
            {
                return 1;
            }
            if (!this.IsRenderedAsSubModel)
            {
                return 1;
            }
            int total, loaded;
            GetLoadProgress(out total, out loaded);
            return total;
        }
    }

    public bool IsRenderedAsSubModel
    {
        // A model with a texture atlas is never drawn as a submodel. Without one, it is drawn
        // through its child parts when it is a submodel that is not a generated-mesh holder, an
        // assembly or a flexible brick, or when it has a textured or submodel child. Only
        // IsFullyLoaded sets HasTextureChild and HasSubModelChild, and only to true, so the answer
        // can change after that check has run.
        get
        {
            if (Atlas == null)
            {
                if ((isSubModel && !IsModelForGeneratedMesh)
                    || IsAssembly
                    || IsFlexibleBrick
                    || HasTextureChild
                    || HasSubModelChild)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool HasTextureChild { get; private set; }
    public bool HasSubModelChild { get; private set; }

    public bool IsSavedAsSubModel
    {
        // Raw isSubModel flag. Unlike IsSubModel, it stays true for generated-mesh models that are
        // saved as submodels.
        get { return isSubModel; }
    }

    public bool IsUserLevelSubModel
    {
        // Submodels the user builds: assemblies, flexible bricks and generated-mesh holders are
        // excluded even when saved as submodels. GetLoadProgress and the user-level recursive part
        // lists branch on this.
        get { return isSubModel && !IsModelForGeneratedMesh && !IsAssembly && !IsFlexibleBrick; }
    }

    public bool IsAssembly
    {
        get
        {
            return PartInfo != null && PartInfo.IsAssembly;
        }
    }

    public bool IsModifiedAssemblyBrick
    {
        get
        {
            return IsAssembly && !string.IsNullOrEmpty(OriginalFilename);
        }
    }


    public List<LDrawPart> SubLDrawPartsList
    {
        // Direct child parts in step order, built once and cached until notifyModified. A model
        // that is not rendered as a submodel gets an empty list, and that empty list stays cached
        // until notifyModified clears it, even if the model is later rendered as a submodel.
        get
        {
            if (cachedSubLDrawPartList == null)
            {
                cachedSubLDrawPartList = new List<LDrawPart>();
                if (IsRenderedAsSubModel)
                {
                    foreach (LDrawStep step in steps)
                    {
                        foreach (LDrawPrimitive primitive in step.SubPrimitives)
                        {
                            if (primitive is LDrawPart)
                            {
                                cachedSubLDrawPartList.Add(primitive as LDrawPart);
                            }
                        }
                    }
                }
            }
            return cachedSubLDrawPartList;
        }
    }

    public HashSet<LDrawPart> RecursiveSubLDrawPartsSet
    {
        // Built on demand only for models rendered as submodels. For any other model it stays null
        // unless it was built earlier.
        get
        {
            if (IsRenderedAsSubModel && cachedRecursiveSubPartSet == null)
            {
                buildRecursiveSubParts();
            }
            return cachedRecursiveSubPartSet;
        }
    }

    public List<LDrawPart> RecursiveSubLDrawPartsList
    {
        // List form of the same traversal, which keeps order and repeats; built under the same
        // rule as the set above.
        get
        {
            if (IsRenderedAsSubModel && cachedRecursiveSubPartList == null)
            {
                buildRecursiveSubParts();
            }
            return cachedRecursiveSubPartList;
        }
    }

    public HashSet<LDrawPart> RecursiveSubLDrawPartsInUserLevelSubModelSet
    {
        // Built on demand only for user-level submodels; for any other model it stays null unless
        // built earlier.
        get
        {
            if (IsUserLevelSubModel && cachedRecursiveSubPartInUserLevelSubModelSet == null)
            {
                buildRecursiveSubPartsInUserLevelSubModel();
            }
            return cachedRecursiveSubPartInUserLevelSubModelSet;
        }
    }

    public List<LDrawPart> RecursiveSubLDrawPartsInUserLevelSubModelList
    {
        get
        {
            if (IsUserLevelSubModel && cachedRecursiveSubPartInUserLevelSubModelList == null)
            {
                buildRecursiveSubPartsInUserLevelSubModel();
            }
            return cachedRecursiveSubPartInUserLevelSubModelList;
        }
    }

    public HashSet<LDrawPart> SubscribedPartsSetForSubModel
    {
        get { return _subscribedPartSetForSubModel; }
    }

    // CAUTION: IsRemoved doesn't mean isInWorld directly.
    // Because, the submodel could be included in another submodel, indirectly.
    // If the other submodel is out of world, then this can be out of world.
    public bool IsHaveAssignedPartInWorld
    {
        get
        {
            // One subscribed part that is not removed is enough to return true; an empty
            // subscription set gives false.
            foreach (LDrawPart part in _subscribedPartSetForSubModel)
            {
                if (!part.IsRemoved)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool IsHaveMoreThanOneAssignedPartInWorld
    {
        get
        {
            // Walks the subscribed parts and returns true as soon as it finds a second one that is
            // not removed.
            bool foundFirstPart = false;
            foreach (LDrawPart part in _subscribedPartSetForSubModel)
            {
                if (!part.IsRemoved)
                {
                    if (!foundFirstPart)
                    {
                        foundFirstPart = true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public bool IsParsed { get; set; }

    public bool IsFullyLoaded
    {
        get
        {
            // Checks that the model of every direct child part is loaded in ModelLibrary for the
            // current LOD choice; this loop only looks at direct children. After a true result,
            // later reads return without locking. Until then, each read takes syncRoot and scans
            // again. An unparsed model logs its file name and reports false. During the scan,
            // loaded children with an atlas, or drawn as submodels, set HasTextureChild and
            // HasSubModelChild.
            using (s_IsFullyLoadedMarker.Auto())
            {
                if (!isFullyLoaded)
                {
                    lock (syncRoot)
                    {
                        if (!IsParsed)
                        {
                            using (SharedProfilerMarkers.DebugLogMarker.Auto())
                            {
                                Debug.Log("IsNotParsed :" + fileName);
                            }

                            return false;
                        }

                        bool isFullyLoaded = true;
                        using (s_PartLoopMarker.Auto())
                        {
                            for (int i = 0, i_max = steps.Count; i < i_max; i++)
                            {
                                LDrawStep step = steps[i];
                                for (int j = 0, j_max = step.SubPrimitives.Count; j < j_max; j++)
                                {
                                    if (step.SubPrimitives[j] is LDrawPart subPart)
                                    {
                                        string subPartName = subPart.PartName;

                                        bool isModelLoaded;
                                        using (s_IsModelLoadedOuterMarker.Auto())
                                        {
                                            isModelLoaded = ModelLibrary.Instance.isModelLoaded(subPartName, useLOD1);
                                        }

                                        if (isModelLoaded)
                                        {
                                            LDrawModel model = ModelLibrary.Instance.GetModelForFileName(subPartName, useLOD1);
                                            if (model.Atlas != null)
                                            {
                                                HasTextureChild = true;
                                            }
                                            if (model.IsRenderedAsSubModel)
                                            {
                                                HasSubModelChild = true;
                                            }
                                        }
                                        else
                                        {
                                            isFullyLoaded = false;
                                        }
                                    }
                                }
                            }
                        }
                        // Stored even when false. The outer check only skips the scan after a true
                        // result, so a false result is computed again on the next read.
                        this.isFullyLoaded = isFullyLoaded;
                    }
                }
                return this.isFullyLoaded;
            }
        }
    }

    public bool IsFullyLoadedWithPhysicalInfo
    {
        get
        {
            // Needs IsFullyLoaded first. For any model that is not a user-level submodel, the
            // connectivity and collider databases must both report physics loaded for fileName,
            // and each list is fetched from its database while it is still null; the collider list
            // is not fetched for modified flexible or assembly bricks. Models drawn as submodels,
            // and flexible models, also need every direct child's model to pass this check, which
            // recurses. Only a true result is cached.
            if (isFullyLoadedWithPhysicalInfo)
            {
                return true;
            }
            if (IsFullyLoaded)
            {
                bool isPhysicalLoaded = true;
                if (!IsUserLevelSubModel)
                {
                    if (!ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(fileName))
                    {
                        isPhysicalLoaded = false;
                    }
                    else if (ConnectivityList == null)
                    {
                        ConnectivityList = ConnectivityDatabaseService.Instance.GetPhysicsListForModel(fileName);
                    }
                    if (!ColliderDatabaseService.Instance.IsPhysicsForModelLoaded(fileName))
                    {
                        isPhysicalLoaded = false;
                    }
                    else if (ColliderList == null && !this.IsModifiedFlexibleOrAssemblyBrick)
                    {
                        ColliderList = ColliderDatabaseService.Instance.GetPhysicsListForModel(fileName);
                    }
                }
                if (IsRenderedAsSubModel || IsFlexibleBrick)
                {
                    foreach (LDrawStep step in steps)
                    {
                        foreach (LDrawPrimitive primitive in step.SubPrimitives)
                        {
                            if (primitive is LDrawPart)
                            {
                                if (!(primitive as LDrawPart).Model.IsFullyLoadedWithPhysicalInfo)
                                {
                                    isPhysicalLoaded = false;
                                }
                            }
                        }
                    }
                }
                if (!isPhysicalLoaded)
                {
                    return false;
                }
                isFullyLoadedWithPhysicalInfo = true;
            }
            else
            {
                return false;
            }
            return isFullyLoadedWithPhysicalInfo;
        }
    }

    public bool IsFullyLoadedWithMetaInfo
    {
        get
        {
            // Needs the physical check first. A model drawn through its own geometry checks that
            // brick meta info is loaded for the item number GetBLItemNoFromLDraw gives for
            // fileName. A model drawn as a submodel instead needs every direct child's model to
            // pass, recursively. Only a true result is cached.
            if (isFullyLoadedWithMetaInfo)
            {
                return true;
            }

            if (IsFullyLoadedWithPhysicalInfo)
            {
                bool isMetaInfoLoaded = true;
                if (!IsRenderedAsSubModel)
                {
                    isMetaInfoLoaded = BLBrickMetaInfoManager.Instance.IsBrickMetaInfoLoaded(PartIdInfoManager.Instance.GetBLItemNoFromLDraw(fileName));
                }
                else
                {
                    foreach (LDrawStep step in steps)
                    {
                        foreach (LDrawPrimitive primitive in step.SubPrimitives)
                        {
                            if (primitive is LDrawPart)
                            {
                                if (!(primitive as LDrawPart).Model.IsFullyLoadedWithMetaInfo)
                                {
                                    isMetaInfoLoaded = false;
                                }
                            }
                        }
                    }
                }
                if (!isMetaInfoLoaded)
                {
                    return false;
                }
                isFullyLoadedWithMetaInfo = true;
            }
            else
            {
                return false;
            }
            return isFullyLoadedWithMetaInfo;
        }
    }

    public Bounds Bounds
    {
        get
        {
            // Runs updateBounds only while isValidBounds is false; otherwise it returns the cached
            // box.
            if (!isValidBounds)
            {
                updateBounds();
            }
            return cachedBounds;
        }
    }

    private float _cachedVolumn = -1f;
    public float Volumn
    {
        get
        {
            // Length of the bounds' size vector, which is the box diagonal: size (2, 3, 6) gives
            // 7. It is computed once, and nothing in this class resets _cachedVolumn, so later
            // changes to the bounds do not change it.
            if (_cachedVolumn < 0f)
            {
                _cachedVolumn = Bounds.size.magnitude;
            }
            return _cachedVolumn;
        }
    }

    public bool IsSubModel
    {
        // Reads false for generated-mesh models even when they are saved as submodels. The setter
        // writes the raw flag, so reading it back can differ from the value set.
        get
        {
            return isSubModel && !IsModelForGeneratedMesh;
        }
        set
        {
            isSubModel = value;
        }
    }

    public Mesh MeshForFace
    {
        get
        {
            // Built once from the face arrays on first read, when no mesh exists yet and there is
            // at least one vertex; otherwise the stored mesh is returned, which may be null. The
            // second check inside lock(this) stops two threads from both building it. Normals come
            // from RecalculateNormals, calculateUVs derives uv from them, and texture UVs, when
            // present, go into uv2.
            if (meshForFace == null && m_vertexArray_face != null && m_vertexArray_face.Length > 0)
            {
                lock (this)
                {
                    if (meshForFace == null && m_vertexArray_face != null && m_vertexArray_face.Length > 0)
                    {
                        Mesh faceMesh = new Mesh();
                        faceMesh.vertices = m_vertexArray_face;
                        faceMesh.triangles = m_indexArray_face;

                        faceMesh.RecalculateNormals();
                        faceMesh.uv = calculateUVs(m_vertexArray_face, faceMesh);

                        if (m_textureUVArray_face != null)
                        {
                            faceMesh.uv2 = m_textureUVArray_face;
                        }

                        meshForFace = faceMesh;
                    }
                }
            }
            return meshForFace;
        }
    }

    public Mesh MeshForColoredFace
    {
        get
        {
            if (meshForColoredFace == null && m_vertexArray_coloredface != null && m_vertexArray_coloredface.Length > 0)
            {
                lock (this)
                {
                    if (meshForColoredFace == null && m_vertexArray_coloredface != null && m_vertexArray_coloredface.Length > 0)
                    {
                        // Each vertex's color code becomes a Color through IColorLibrary, so the
                        // colored-face mesh carries its color per vertex.
                        Color[] faceColorArray = new Color[m_colorArray_coloredface.Length];
                        for (int i = 0; i < m_vertexArray_coloredface.Length; i++)
                        {
                            faceColorArray[i] = IColorLibrary.Instance.GetColorForLDrawCode(m_colorArray_coloredface[i]);
                        }

                        Mesh coloredFaceMesh = new Mesh();
                        coloredFaceMesh.vertices = m_vertexArray_coloredface;
                        coloredFaceMesh.triangles = m_indexArray_coloredface;
                        coloredFaceMesh.RecalculateNormals();
                        Vector2[] uvArray = calculateUVs(m_vertexArray_coloredface, coloredFaceMesh);

                        coloredFaceMesh.colors = faceColorArray;
                        coloredFaceMesh.uv = uvArray;
                        meshForColoredFace = coloredFaceMesh;
                    }
                }
            }
            return meshForColoredFace;
        }
    }

    public Mesh MeshForEdge
    {
        get
        {
            if (meshForEdge == null && m_vertexArray_edge != null && m_vertexArray_edge.Length > 0)
            {
                lock (this)
                {
                    if (meshForEdge == null && m_vertexArray_edge != null && m_vertexArray_edge.Length > 0)
                    {
                        // Edges become a line-topology mesh in submesh 0, with no normals or UVs.
                        Mesh edgeMesh = new Mesh();
                        edgeMesh.vertices = m_vertexArray_edge;
                        edgeMesh.SetIndices(m_indexArray_edge, MeshTopology.Lines, 0);
                        meshForEdge = edgeMesh;
                    }
                }
            }
            return meshForEdge;
        }
    }

    public bool IsCertified { get; private set; }

    public string DescriptionLowerCase
    {
        get
        {
            // Null or empty descriptions give an empty string. The Description setter clears this
            // cache, so the next read lowers the new text.
            if (descriptionLowerCase == null)
            {
                if (description == null || description == "")
                {
                    descriptionLowerCase = "";
                }
                else
                {
                    descriptionLowerCase = description.ToLower();
                }
            }
            return descriptionLowerCase;
        }
    }

    public string Description
    {
        get { return description; }
        set
        {
            description = value;
            descriptionLowerCase = null;
        }
    }

    public string FileName
    {
        get
        {
            return fileName;
        }
        set
        {
            // Each part subscribed as a user of this submodel is renamed along with it, so its
            // PartName follows the model. Direct assignments to fileName elsewhere in this class,
            // such as in initWithLines, do not rename these parts.
            fileName = value;
            fileNameLower = fileName.ToLower();
            //	notify to subscribed parts
            foreach (LDrawPart part in _subscribedPartSetForSubModel)
            {
                part.PartName = fileName;
            }
        }
    }

    public string ModelName
    {
        get
        {
            return modelName;
        }
        set
        {
            modelName = value;
        }
    }

    public string ModelNameWOExt { get; set; }

    public string Author { get; set; }

    public List<LDrawStep> Steps
    {
        get
        {
            return steps;
        }
    }

    public bool IsOptimized
    {
        get { return isOptimized; }
    }

    /// <summary>
    /// False after any step is added, removed or inserted; UpdateStepIndex renumbers the steps and
    /// sets it back to true.
    /// </summary>
    private bool isValidStepIndex;
    public bool IsValidStepIndex
    {
        get
        {
            return isValidStepIndex;
        }
        set
        {
            this.isValidStepIndex = value;
        }
    }

    public bool IsLocked { get; set; } = false;

    public bool IsModelForGeneratedMesh { get; set; }
    public bool IsModelForGeneratedString { get; set; }
    /// <summary>
    /// Set by notifyMeshModified and, for generated meshes, by the copying constructor.
    /// GenerateTriangleForGeneratedMesh reads it and clears it.
    /// </summary>
    private bool IsMeshModified { get; set; }

    public bool IsValidAssignPart { get; set; }

    public void Dispose()
    {
        // Detaches every part subscribed through Subscribe by clearing its model without
        // notifications, empties that set, and destroys the cached meshes. Submodel subscriptions
        // are left as they are. Meshes that a clone from the copying constructor shares with this
        // model are destroyed for both.
        foreach (LDrawPart part in _subscribedPartSet)
        {
            part.ModelWONotification = null;
        }
        _subscribedPartSet.Clear();
        DisposeCachedData();
    }

    public void DisposeGeneratedMesh()
    {
        // Only generated-mesh and generated-string models are disposed; for any other model this
        // returns without doing anything.
        if (!IsModelForGeneratedMesh && !IsModelForGeneratedString)
        {
            return;
        }
        Dispose();
    }

    public void DisposeCachedData()
    {
        // A Unity object tests false when it is null or already destroyed, so each mesh is
        // destroyed at most once and then set to null. Clearing isOptimized and isFullyLoaded lets
        // the next optimize rebuild the geometry and the next IsFullyLoaded scan the children
        // again.
        if (meshForCollider)
        {
            MonoBehaviour.DestroyImmediate(meshForCollider);
        }
        if (meshForFace)
        {
            MonoBehaviour.DestroyImmediate(meshForFace);
        }
        if (meshForColoredFace)
        {
            MonoBehaviour.DestroyImmediate(meshForColoredFace);
        }
        if (meshForEdge)
        {
            MonoBehaviour.DestroyImmediate(meshForEdge);
        }

        meshForCollider = null;
        meshForFace = null;
        meshForColoredFace = null;
        meshForEdge = null;
        isOptimized = false;
        isFullyLoaded = false;
    }

    public bool IsUserLevelSubModelOrAssembly()
    {
        // Like IsUserLevelSubModel, but assemblies are kept.
        return isSubModel && !IsModelForGeneratedMesh && !IsFlexibleBrick;
    }

    public void Subscribe(LDrawPart part)
    {
        // Parts in this set are detached by Dispose.
        _subscribedPartSet.Add(part);
    }

    public void Unsubscribe(LDrawPart part)
    {
        _subscribedPartSet.Remove(part);
    }

    public void SubscribeForSubModel(LDrawPart part)
    {
        // Once any subscribed part is in the world, every direct child part is marked as not
        // removed. Only direct children are changed here; deeper levels follow through their own
        // submodels.
        _subscribedPartSetForSubModel.Add(part);
        if (IsHaveAssignedPartInWorld)
        {
            foreach (LDrawPart subPart in SubLDrawPartsList)
            {
                subPart.IsRemoved = false;
            }
        }
    }

    public void UnsubscribeSubModel(LDrawPart part)
    {
        // When no subscribed part is left in the world, every direct child part is marked removed;
        // while at least one remains, the children are left unchanged.
        _subscribedPartSetForSubModel.Remove(part);
        if (!IsHaveAssignedPartInWorld)
        {
            foreach (LDrawPart subPart in SubLDrawPartsList)
            {
                subPart.IsRemoved = true;
            }
        }
    }

    public void NotifyMetaInfoModified(bool isPrice = false)
    {
        // Runs the chosen listener list and then clears it, so each registration fires at most
        // once. isPrice selects the price list instead of the meta-info list.
        if (!isPrice)
        {
            EventDelegate.Execute(this.onMetaInfoModified);
            this.onMetaInfoModified.Clear();
        }
        else
        {
            EventDelegate.Execute(this.onPriceInfoModified);
            this.onPriceInfoModified.Clear();
        }
    }

    public void InvalidateSubPartsModel()
    {
        // Drops the model reference of each direct child part without notifications, then clears
        // isFullyLoaded so the next IsFullyLoaded scan runs again; that scan looks up children by
        // PartName.
        foreach (LDrawStep step in this.Steps)
        {
            foreach (var p in step.SubPrimitives)
            {
                LDrawPart sp = p as LDrawPart;
                if (sp != null)
                {
                    sp.ModelWONotification = null;
                }
            }
        }
        isFullyLoaded = false;
    }
    public void UpdateStepIndex()
    {
        // Numbers the steps from 0 in list order, so three steps get 0, 1 and 2, then marks the
        // numbering valid.
        int count = 0;
        foreach (LDrawStep step in steps)
        {
            step.Index = count;
            count++;
        }
        isValidStepIndex = true;
    }

    static readonly ProfilerMarker s_AddStepMarker = new ProfilerMarker("LDrawModel.AddStep");
    public void addStep(LDrawStep step)
    {
        // Appends the step, makes this model its parent and makes it LastStep, marks step indices
        // invalid and drops the cached brick count. The step also gets this model's UID generator,
        // and a UID is assigned only when that generator exists. onStepIndexModified fires once
        // for every step added.
        using (s_AddStepMarker.Auto())
        {
            isValidStepIndex = false;
            steps.Add(step);
            step.ParentModel = this;
            LastStep = step;
            m_totalBricks = -1;
            step.UIDGeneratorInstance = this.UIDGeneratorInstance;
            if (this.UIDGeneratorInstance != null)
            {
                this.UIDGeneratorInstance.AssignUID(step);
            }
            EventDelegate.Execute(this.onStepIndexModified);
        }
    }

    public void removeStep(LDrawStep step)
    {
        // Detaches the step from this model and from the UID generator. LastStep moves to the new
        // last step only when the removed step was LastStep and other steps remain; when the list
        // becomes empty, LastStep still refers to the removed step.
        isValidStepIndex = false;
        steps.Remove(step);
        step.ParentModel = null;
        if ((LastStep == step) && (steps.Count != 0))
        {
            LastStep = steps[steps.Count - 1];
        }
        m_totalBricks = -1;
        step.UIDGeneratorInstance = null;
        EventDelegate.Execute(this.onStepIndexModified);
    }

    public void insertStep(int index, LDrawStep step)
    {
        // An index at or past the end appends; otherwise the step goes before the step now at that
        // index. LastStep is then set to the final element. With three steps, index 5 appends the
        // step as the fourth, which becomes LastStep; index 1 makes it the second, and LastStep
        // stays the old third step.
        isValidStepIndex = false;
        if (steps.Count <= index)
        {
            steps.Add(step);
        }
        else
        {
            steps.Insert(index, step);
        }
        step.ParentModel = this;
        if (steps.Count != 0)
        {
            LastStep = steps[steps.Count - 1];
        }
        m_totalBricks = -1;
        step.UIDGeneratorInstance = this.UIDGeneratorInstance;
        if (this.UIDGeneratorInstance != null)
        {
            this.UIDGeneratorInstance.AssignUID(step);
        }
        EventDelegate.Execute(this.onStepIndexModified);
    }

    public void notifyModified()
    {
        // Invalidates everything derived from step contents: bounds, all cached part lists and the
        // brick count. onModelModified listeners run after the caches are cleared, so anything
        // they read is rebuilt from the current steps.
        isValidBounds = false;
        cachedSubLDrawPartList = null;
        cachedRecursiveSubPartSet = null;
        cachedRecursiveSubPartList = null;
        cachedRecursiveSubPartInUserLevelSubModelSet = null;
        cachedRecursiveSubPartInUserLevelSubModelList = null;
        m_totalBricks = -1;
        EventDelegate.Execute(this.onModelModified);
    }

    public void notifyMeshModified()
    {
        // A mesh change also counts as a model change. IsMeshModified is set so the next write
        // regenerates the triangle lines, then onMeshModified runs, followed by notifyModified.
        IsMeshModified = true;
        EventDelegate.Execute(this.onMeshModified);
        notifyModified();
    }

    public void notifyRenamed()
    {
        EventDelegate.Execute(this.onModelRenamed);
    }

    public bool initWithLines(string[] strlines)
    {
        // Shorthand overloads: the whole array is the model range, and withCache defaults to true.
        return initWithLines(strlines, new Range(0, strlines.Length), true);
    }

    public bool initWithLines(string[] strlines, bool withCache)
    {
        return initWithLines(strlines, new Range(0, strlines.Length), withCache);
    }

    public bool initWithLines(string[] strlines, Range modelRange)
    {
        return initWithLines(strlines, modelRange, true);
    }

    public void initHeaderWithLines(string[] strlines)
    {
        initHeaderWithLines(strlines, new Range(0, strlines.Length));
    }

    public void initHeaderWithLines(string[] strlines, Range modelRange)
    {
        // Reads only the header, and an empty range returns at once. An MPD FILE line supplies
        // fileName and is excluded, along with a closing NOFILE line, before parseHeaderFromLines
        // runs. No steps are created. Because the header index is cached, a later initWithLines on
        // the same model skips the header without reading it again.
        if (modelRange.Length <= 0)
        {
            return;
        }

        string subModelName;
        Range dataRange = null;

        if (lineIsMPDModelStart(strlines[modelRange.StartIndex], out subModelName))
        {
            //	this is the multi-model file
            fileName = subModelName;
            fileNameLower = fileName.ToLower();
            if (lineIsMPDModelEnd(strlines[modelRange.EndIndex]))
            {
                dataRange = new Range(modelRange.StartIndex + 1, modelRange.Length - 2);
            }
            else
            {
                dataRange = new Range(modelRange.StartIndex + 1, modelRange.Length - 1);
            }
        }
        else
        {
            //	either that or, the model file
            dataRange = modelRange;
        }

        parseHeaderFromLines(strlines, dataRange);
    }

    public static readonly char[] InvalidSubmodelNameChars = new[] { '/', '\\' };

    /// <summary>
    /// Lock for the IsFullyLoaded scan; the MeshFor properties lock on the instance instead.
    /// </summary>
    readonly object syncRoot = new object();
    /// <summary>
    /// Parts that use this model through Subscribe, and parts that use it as a submodel through
    /// SubscribeForSubModel. The second set drives renames in the FileName setter and the removed
    /// flags on child parts.
    /// </summary>
    readonly HashSet<LDrawPart> _subscribedPartSet = new HashSet<LDrawPart>();
    readonly HashSet<LDrawPart> _subscribedPartSetForSubModel = new HashSet<LDrawPart>();
    static readonly ProfilerMarker s_IsFullyLoadedMarker = new ProfilerMarker("LDrawModel.IsFullyLoaded");
    static readonly ProfilerMarker s_PartLoopMarker = new ProfilerMarker("Step + Part Loop");
    static readonly ProfilerMarker s_GetLoadProgressMarker = new ProfilerMarker("LDrawModel.GetLoadProgress");

    static readonly ProfilerMarker s_InitWithLinesMarker = new ProfilerMarker("LDrawModel.InitWithLines");
    static readonly ProfilerMarker s_LineIsMPDModelStartMarker = new ProfilerMarker("LDrawModel.LineIsMPDModelStart");
    static readonly ProfilerMarker s_LineIsMPDModelEndMarker = new ProfilerMarker("LDrawModel.LineIsMPDModelEnd");
    static readonly ProfilerMarker s_ParseHeaderFromLinesMarker = new ProfilerMarker("LDrawModel.ParseHeaderFromLines");
    static readonly ProfilerMarker s_CheckTextureMarker = new ProfilerMarker("LDrawModel.CheckTexture");
    static readonly ProfilerMarker s_IsModelLoadedOuterMarker = new ProfilerMarker("IsModelLoaded Outer");

    /// <summary>
    /// Parses one model: an MPD wrapper is handled as in initHeaderWithLines, the header is read,
    /// then the remaining lines are cut into steps one at a time. It returns false only when the
    /// FILE line carried no name, which leaves fileName null. Otherwise it marks the model parsed
    /// and returns true, even when a step stopped the loop or an exception was logged, keeping the
    /// steps read so far.
    /// </summary>
    public bool initWithLines(string[] strlines, Range modelRange, bool withCache)
    {
        using (s_InitWithLinesMarker.Auto())
        {
            Range dataRange = null;

            if (lineIsMPDModelStart(strlines[modelRange.StartIndex], out string subModelName))
            {
                //	this is the multi-model file
                fileName = subModelName;
                fileNameLower = fileName.ToLower();
                if (lineIsMPDModelEnd(strlines[modelRange.EndIndex]))
                {
                    dataRange = new Range(modelRange.StartIndex + 1, modelRange.Length - 2);
                }
                else
                {
                    dataRange = new Range(modelRange.StartIndex + 1, modelRange.Length - 1);
                }
            }
            else
            {
                //	either that or, the model file
                dataRange = modelRange;
            }

            int headerLineCount = parseHeaderFromLines(strlines, dataRange);
            dataRange.Length = dataRange.Length - headerLineCount + dataRange.StartIndex;
            dataRange.StartIndex = headerLineCount;

            //	process steps
            int curStep = dataRange.StartIndex;  //	 exclude header line
            // Only a FILE line with no name leaves fileName null here, because the constructors
            // always give it a value.
            if (fileName == null)
            {
                return false;
            }

            try
            {
                do
                {
                    // Each pass asks LDrawStep for the extent of the next step within the lines
                    // from curStep to the end of the data; a null range means nothing is left to
                    // parse.
                    Range stepRange = LDrawStep.getRangeOfStep(strlines, new Range(curStep,
                                                                                    dataRange.EndIndex - curStep + 1));

                    if (stepRange == null)
                    {
                        break;
                    }

                    LDrawStep step = new LDrawStep();
                    // The LOD choice is copied to the step before it parses its lines.
                    step.useLOD1 = useLOD1;
                    if (!step.initWithLines(strlines, stepRange, withCache))
                    {
                        break;
                    }

                    addStep(step);

                    // One certified step makes the whole model certified, and nothing here clears
                    // that flag.
                    if (step.IsCertified)
                    {
                        IsCertified = true;
                    }

                    // The next search starts on the line after this step, and the loop ends once
                    // that start passes the end of the data.
                    curStep = stepRange.EndIndex + 1;
                    if (curStep <= dataRange.EndIndex)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                } while (true);

                // A model with no parsed steps still gets one empty step, which also sets
                // LastStep. This is skipped when an exception ended the loop.
                if (steps.Count == 0)
                {
                    LDrawStep newStep = new LDrawStep();
                    addStep(newStep);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Texture comments are scanned only after all steps exist, so CheckTexture sees every
            // comment primitive.
            CheckTexture();

            IsParsed = true;
            return true;
        }
    }

    private void CheckTexture()
    {
        // Builds the texture atlas from comment primitives in step order. A "0 PE_TEX_PATH" line
        // sets the texture size used by the "0 PE_TEX_INFO" lines after it; each INFO line is
        // added with the size from the latest PATH line, or with null when no PATH line came
        // before it. The atlas is created at the first INFO line, so a model without one keeps a
        // null Atlas.
        using (s_CheckTextureMarker.Auto())
        {
            int[] textureSize = null;
            foreach (LDrawStep step in steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawComment)
                    {
                        var comment = primitive as LDrawComment;
                        var strComment = comment.StrValue;
                        if (strComment.StartsWith("0 PE_TEX_INFO"))
                        {
                            var texInfo = LDrawTextureInfo.Create(strComment);
                            if (Atlas == null)
                            {
                                Atlas = new LDrawTextureAtlas();
                            }
                            Atlas.AddInfo(textureSize, texInfo);
                        }
                        else if (strComment.StartsWith("0 PE_TEX_PATH"))
                        {
                            textureSize = LDrawTextureInfo.ParsePath(strComment);
                        }
                    }
                }
            }
        }
    }

    private int parseHeaderFromLines(string[] lines, Range range)
    {
        // Reads header lines starting at range.StartIndex and returns the absolute index of the
        // first line outside the header. The first line, if it is any "0" comment other than STEP,
        // becomes the description. After it, lines are consumed while each one matches a known
        // key. The model name is then resolved against the part id tables. The result is cached in
        // firstNonHeaderIndex, so only the first call on an instance reads anything.
        using (s_ParseHeaderFromLinesMarker.Auto())
        {
            if (this.firstNonHeaderIndex >= 0)
            {
                return this.firstNonHeaderIndex;
            }

            string line = null;
            bool parsedHeader = false;
            string strValue;

            this.firstNonHeaderIndex = range.StartIndex;

            try
            {
                line = lines[range.StartIndex];
                if (getHeaderInfoFor(line, "", out strValue))
                {
                    this.description = strValue;
                    this.firstNonHeaderIndex++;
                }

                parsedHeader = true;

                // firstNonHeaderIndex advances together with i on every recognized line, so the "+
                // 3" bound moves with it. The loop therefore ends at the first unrecognized line
                // or at the end of the array.
                for (int i = this.firstNonHeaderIndex;
                    i < this.firstNonHeaderIndex + 3 && parsedHeader && i < lines.Length;
                    i++)
                {
                    line = lines[i];

                    // Each line must match a key for the loop to continue. Keys are compared with
                    // the whole second token, so a FlexibleBrickControlPoint key does not match a
                    // FlexibleBrickControlPointUnitLength line.
                    parsedHeader = false;
                    if (getHeaderInfoFor(line, "Name:", out strValue))
                    {
                        this.modelName = strValue;
                        // The extension is removed from the lower-cased name, so "Brick.DAT"
                        // becomes "brick".
                        this.ModelNameWOExt = modelName.ToLower().Replace(".dat", "");
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, "Author:", out strValue))
                    {
                        this.Author = strValue;
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, FlexibleBrickHeader, out strValue))
                    {
                        // A FlexibleBrick: line names the file this model was derived from, and
                        // PartInfo is looked up from its lower-case form right away.
                        this.OriginalFilename = strValue;
                        PartInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDrawLower(originalFileNameLower);
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, ModelForGeneratedMeshHeader, out strValue))
                    {
                        this.IsModelForGeneratedMesh = true;
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, FlexibleBrickControlPointHeader, out strValue))
                    {
                        if (this.ControlPointPositionForFlexiblePart == null)
                        {
                            this.ControlPointPositionForFlexiblePart = new List<Vector3>();
                        }
                        // Control point lines are added in file order, and the list is created at
                        // the first one.
                        this.ControlPointPositionForFlexiblePart.Add(Vector3Utility.parstString(strValue));
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, FlexibleBrickLockedControlPointHeader, out strValue))
                    {
                        // The set is replaced, not merged: a value of "0,3,x" gives {0, 3} because
                        // entries that are not integers are skipped, and an empty value clears the
                        // set.
                        LockedControlPointIndexSet.Clear();
                        strValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(indexText =>
                        {
                            if (int.TryParse(indexText, out int lockedIndex))
                            {
                                LockedControlPointIndexSet.Add(lockedIndex);
                            }
                        });
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, FlexibleBrickControlPointUnitLengthHeader, out strValue))
                    {
                        // Parsed with the invariant culture to match writeModelToBuilder, so "0.5"
                        // reads the same in every locale. On failure TryParse leaves 0 in the
                        // field, which is then set to -1.
                        if (!float.TryParse(strValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.ControlPointUnitLength))
                        {
                            this.ControlPointUnitLength = -1;
                        }
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, "NumOfBricks:", out strValue))
                    {
                        // int.Parse throws on a malformed count. The catch below then ends header
                        // parsing, and this line is not counted as header.
                        m_totalBricks = int.Parse(strValue);
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, "BL_Item_No", out strValue))
                    {
                        CustomBLItemNo = strValue;
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, "CustomBrick", out strValue))
                    {
                        // Marker line only; it is consumed without changing any field.
                        parsedHeader = true;
                    }
                    else if (getHeaderInfoFor(line, "", out strValue))
                    {
                        // A free comment continues the header only when it is one of these two
                        // exact texts; any other free comment ends it.
                        if (strValue.Equals("LDraw.org Official Model Repository") || strValue.Equals("Unofficial Model"))
                        {
                            parsedHeader = true;
                        }
                    }

                    if (parsedHeader)
                    {
                        this.firstNonHeaderIndex++;
                    }
                }
            }
            catch {; }

            // This part also runs after an exception above. ldrawModelName keeps the name as read,
            // with backslashes turned into forward slashes, before any item-number replacement.
            string newLDrawModelName = modelName;
            this.ldrawModelName = newLDrawModelName;
            this.ldrawModelName = this.ldrawModelName.Replace("\\", "/");
            // The item-number lookup prefers the lower-case original filename. A hit marks the
            // model as an item, may replace the description with one looked up from modelName, and
            // makes the item number the model name. Without a hit, a BL_Item_No header value is
            // used the same way but leaves the description unchanged.
            var blItemNo = string.Empty;
            if (!string.IsNullOrEmpty(originalFileNameLower))
            {
                blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDrawLower(originalFileNameLower);
            }
            else
            {
                blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(modelName);
            }
            if (!string.IsNullOrEmpty(blItemNo))
            {
                IsBLItem = true;
                var description = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(modelName);
                if (!string.IsNullOrEmpty(description))
                {
                    this.description = description;
                }
                modelName = blItemNo;
                ModelNameWOExt = modelName.ToLower().Replace(".dat", "");
            }
            else if (!string.IsNullOrEmpty(CustomBLItemNo))
            {
                IsBLItem = true;
                modelName = CustomBLItemNo;
                ModelNameWOExt = modelName.ToLower().Replace(".dat", "");
            }

            return this.firstNonHeaderIndex;
        }
    }

    private bool getHeaderInfoFor(string originalLine, string key, out string strValue)
    {
        // Tests one line against a header key and returns the value that follows it. Double spaces
        // are collapsed once and the line is trimmed before splitting on single spaces, which lets
        // "0 Name:  x" written by writeModelToBuilder read back with the value "x". Only lines
        // whose first token is "0" qualify. With an empty key, any such line matches except one
        // whose second token is STEP, a bare "0" gives an empty value, and the value is every
        // token after the "0". With a key, the second token must equal it, and the value is the
        // remaining tokens joined by single spaces.
        bool isValid = false;

        strValue = "";
        string[] tokens = originalLine.Replace("  ", " ").Trim().Split(new char[] { ' ' });
        if (tokens.Length == 0)
        {
            return false;
        }

        if (tokens[0].Equals("0"))
        {
            if (key.Length == 0)
            {
                isValid = true;
            }
            else if (tokens.Length > 1
                     && key.Equals(tokens[1]))
            {
                isValid = true;
            }

            if (isValid)
            {
                //	name tag
                if (key.Length == 0)
                {
                    if (tokens.Length > 2)
                    {
                        strValue = tokens[1];
                        if (strValue.Equals("STEP"))
                        {
                            isValid = false;
                        }

                        for (int c = 2; c < tokens.Length; ++c)
                        {
                            strValue += " " + tokens[c];
                        }
                    }
                    else if (tokens.Length == 2)
                    {
                        strValue = tokens[1];
                        if (strValue.Equals("STEP"))
                        {
                            isValid = false;
                        }
                    }
                }
                else if (tokens.Length > 2)
                {
                    strValue = tokens[2];
                    for (int i = 3; i < tokens.Length; ++i)
                    {
                        strValue += " " + tokens[i];
                    }
                }
            }
        }

        return isValid;
    }

    public static Range getRangeOfModel(string[] lines, Range fileRange)
    {
        if (fileRange.Length == 0)
        {
            return new Range();
        }

        string line;
        string submodelName;

        int startline = fileRange.StartIndex;
        int endLine = fileRange.EndIndex;

        line = lines[startline];
        if (lineIsMPDModelStart(line, out submodelName))
        {
            //  find the end of the model
            //	i.e. 0 FILE or  0 NOFILE
            for (int i = startline + 1; i <= endLine; i++)
            {
                line = lines[i];
                //	this is the end of the model or the whole file.
                if (lineIsMPDModelEnd(line))
                {
                    endLine = i;
                    break;
                }
                else if (lineIsMPDModelStart(line, out submodelName))
                {
                    endLine = i - 1;
                    break;
                }
            }
        }

        return new Range(startline, endLine - startline + 1);
    }

    static readonly ProfilerMarker s_ProfilerMarkerCollectFacesAndLines = new ProfilerMarker("LDrawModel.CollectFacesAndLines");
    static readonly ProfilerMarker s_ProfilerMarkerCollectFacesAndLinesChildren = new ProfilerMarker("LDrawModel.CollectFacesAndLines - OptimizeChildren");
    static readonly ProfilerMarker s_ProfilerMarkerCollectFacesAndLinesSelf = new ProfilerMarker("LDrawModel.CollectFacesAndLines - CollectGeometry");

    private void collectFacesAndLines(bool useMainPool)
    {
        // Flattens this model's own lines, triangles and quads, plus the geometry of every child
        // part transformed by that child's matrix, into the m_ arrays. A first pass sizes the
        // arrays and optimizes children where needed. A second pass copies the data, moving what
        // has been collected into a new divided part whenever the next item would overflow. A last
        // step trims the arrays to what was written. Child parts whose models already hold Mesh
        // objects are listed in subPartsForDividingVertex instead of being merged.
        int maxEdgeVertex = 0;
        int maxFaceVertex = 0;
        int maxColoredFaceVertex = 0;

        int maxEdgeIndex = 0;
        int maxFaceIndex = 0;
        int maxColoredFaceIndex = 0;

        int vertexCount = 0;
        int vertexCountForEdge = 0;
        int coloredVertexCount = 0;

        int indexCountForFace = 0;
        int indexCountForColoredFace = 0;

        Vector3[] childEdgeVertexList = null;
        int[] childEdgeIndexList = null;

        Vector3[] childVertexList = null;
        int[] childTriangleIndexList = null;

        Vector3[] childColoredVertexList = null;
        int[] childColoredTriangleIndexList = null;
        int[] childColoredColorList = null;

        int indexA, indexB, indexC;
        Vector3[] childVertexArray;

        void CopyIntoNewDividingPart()
        {
            // Moves everything collected so far into a fresh divided model and resets the running
            // counts, so collection resumes at index 0 in the same arrays that are already
            // allocated. The edge index array is copied with the edge vertex count as its length.
            var dividingPart = CreateDividingPart();
            dividingPart.Model.m_vertexArray_edge = new Vector3[vertexCountForEdge];
            dividingPart.Model.m_indexArray_edge = new int[vertexCountForEdge];

            dividingPart.Model.m_vertexArray_face = new Vector3[vertexCount];
            dividingPart.Model.m_indexArray_face = new int[indexCountForFace];
            dividingPart.Model.m_uvArray_face = new Vector3[vertexCount];

            dividingPart.Model.m_vertexArray_coloredface = new Vector3[coloredVertexCount];
            dividingPart.Model.m_indexArray_coloredface = new int[indexCountForColoredFace];
            dividingPart.Model.m_uvArray_coloredface = new Vector3[coloredVertexCount];
            dividingPart.Model.m_colorArray_coloredface = new int[coloredVertexCount];

            Array.Copy(m_vertexArray_edge, dividingPart.Model.m_vertexArray_edge, vertexCountForEdge);
            Array.Copy(m_indexArray_edge, dividingPart.Model.m_indexArray_edge, vertexCountForEdge);

            Array.Copy(m_vertexArray_face, dividingPart.Model.m_vertexArray_face, vertexCount);
            Array.Copy(m_indexArray_face, dividingPart.Model.m_indexArray_face, indexCountForFace);

            Array.Copy(m_vertexArray_coloredface, dividingPart.Model.m_vertexArray_coloredface, coloredVertexCount);
            Array.Copy(m_indexArray_coloredface, dividingPart.Model.m_indexArray_coloredface, indexCountForColoredFace);
            Array.Copy(m_colorArray_coloredface, dividingPart.Model.m_colorArray_coloredface, coloredVertexCount);

            vertexCountForEdge = 0;
            vertexCount = 0;
            indexCountForFace = 0;
            coloredVertexCount = 0;
            indexCountForColoredFace = 0;
        }

        // First pass collect raw counts to according buffers.
        for (int i = 0; i < steps.Count; i++)
        {
            List<LDrawPrimitive> primitives = steps[i].SubPrimitives;
            for (int j = 0; j < primitives.Count; j++)
            {
                LDrawPrimitive primitive = primitives[j];
                // A line adds 2 vertices and 2 indices, a triangle 3 and 3, and a quad 4 vertices
                // and 6 indices because it is split into two triangles. Color code 16 is LDraw's
                // inherited color and is counted in the face buffers; any other code is counted in
                // the colored-face buffers.
                if (primitive is LDrawLine)
                {
                    maxEdgeVertex += 2;
                    maxEdgeIndex += 2;
                }
                else if (primitive is LDrawTriangle)
                {
                    if (primitive.ColorCode == 16)
                    {
                        maxFaceVertex += 3;
                        maxFaceIndex += 3;
                    }
                    else
                    {
                        maxColoredFaceVertex += 3;
                        maxColoredFaceIndex += 3;
                    }
                }
                else if (primitive is LDrawQuad)
                {
                    if (primitive.ColorCode == 16)
                    {
                        maxFaceVertex += 4;
                        maxFaceIndex += 6;
                    }
                    else
                    {
                        maxColoredFaceVertex += 4;
                        maxColoredFaceIndex += 6;
                    }
                }
                else if (primitive is LDrawPart)
                {
                    LDrawPart part = primitive as LDrawPart;
                    // Children rendered as submodels add nothing here. A child not yet optimized
                    // is optimized now. An optimized child placed with an inverted transform, or
                    // one whose determinant is not exactly 1 in absolute value, gets a model from
                    // getModelForFileNameReload if its current model already built meshes; that
                    // model is optimized again, so the child can be counted below instead of being
                    // kept as a separate part.
                    if (part.Model != null && !part.Model.IsRenderedAsSubModel)
                    {
                        if (!part.Model.IsOptimized)
                        {
                            part.Model.optimize(useMainPool);
                        }
                        else if (part.IsInverted || !object.Equals(Math.Abs(part.Det), 1f))
                        {
                            if (part.Model.meshForFace != null
                                || part.Model.meshForEdge != null
                                || part.Model.meshForColoredFace != null)
                            {
                                part.Model = ModelLibrary.Instance.getModelForFileNameReload(part.PartName, part.Model.useLOD1);
                                part.Model.optimize(useMainPool);
                            }
                        }
                        // Only children without built meshes are counted. AdjustStudColor runs
                        // first because it can change the color code that decides which buffer the
                        // child's faces count toward. The child's own face arrays go to the face
                        // or colored-face counts by that color code, and its colored-face arrays
                        // always count as colored.
                        if (!(part.Model.meshForFace != null
                             || part.Model.meshForColoredFace != null
                             || part.Model.meshForEdge != null))
                        {
                            AdjustStudColor(part);
                            maxEdgeVertex += part.Model.m_vertexArray_edge == null ? 0 : part.Model.m_vertexArray_edge.Length;
                            maxEdgeIndex += part.Model.m_indexArray_edge == null ? 0 : part.Model.m_indexArray_edge.Length;

                            if (primitive.ColorCode == 16)
                            {
                                maxFaceVertex += part.Model.m_vertexArray_face == null ? 0 : part.Model.m_vertexArray_face.Length;
                                maxFaceIndex += part.Model.m_indexArray_face == null ? 0 : part.Model.m_indexArray_face.Length;
                            }
                            else
                            {
                                maxColoredFaceVertex += part.Model.m_vertexArray_face == null ? 0 : part.Model.m_vertexArray_face.Length;
                                maxColoredFaceIndex += part.Model.m_indexArray_face == null ? 0 : part.Model.m_indexArray_face.Length;
                            }
                            maxColoredFaceVertex += part.Model.m_vertexArray_coloredface == null ? 0 : part.Model.m_vertexArray_coloredface.Length;
                            maxColoredFaceIndex += part.Model.m_indexArray_coloredface == null ? 0 : part.Model.m_indexArray_coloredface.Length;
                        }
                    }
                }
            }
        }

        //	allocate array
        m_vertexArray_edge = new Vector3[Math.Min(maxEdgeVertex, MaxVertexCountForArray)];
        // Each array is capped at MaxVertexCountForArray, and geometry beyond the cap is handled
        // by the splits in the second pass; 80000 counted face vertices allocate 65000 slots.
        m_indexArray_edge = new int[Math.Min(maxEdgeIndex, MaxVertexCountForArray)];

        m_vertexArray_face = new Vector3[Math.Min(maxFaceVertex, MaxVertexCountForArray)];
        m_indexArray_face = new int[Math.Min(maxFaceIndex, MaxVertexCountForArray)];

        m_vertexArray_coloredface = new Vector3[Math.Min(maxColoredFaceVertex, MaxVertexCountForArray)];
        m_colorArray_coloredface = new int[Math.Min(maxColoredFaceVertex, MaxVertexCountForArray)];
        m_indexArray_coloredface = new int[Math.Min(maxColoredFaceIndex, MaxVertexCountForArray)];

        // Second pass collection that includes child parts.
        for (int i = 0; i < steps.Count; i++)
        {
            List<LDrawPrimitive> primitives = steps[i].SubPrimitives;
            for (int j = 0; j < primitives.Count; j++)
            {
                LDrawPrimitive primitive = primitives[j];
                childVertexArray = primitive.Vertices;
                if (primitive is LDrawLine)
                {
                    // A split happens before writing if the item would not fit under the array
                    // cap. With 64999 edge vertices collected, the next line needs 2 more, so
                    // CopyIntoNewDividingPart runs and the line is written at index 0.
                    if (vertexCountForEdge + 2 > MaxVertexCountForArray)
                    {
                        CopyIntoNewDividingPart();
                    }
                    m_vertexArray_edge[vertexCountForEdge] = childVertexArray[0];
                    m_vertexArray_edge[vertexCountForEdge + 1] = childVertexArray[1];
                    m_indexArray_edge[vertexCountForEdge] = vertexCountForEdge;
                    m_indexArray_edge[vertexCountForEdge + 1] = vertexCountForEdge + 1;
                    vertexCountForEdge += 2;
                }
                else if (primitive is LDrawTriangle)
                {
                    if (primitive.ColorCode == 16)
                    {
                        if (vertexCount + 3 > MaxVertexCountForArray
                            || indexCountForFace + 3 > MaxVertexCountForArray)
                        {
                            CopyIntoNewDividingPart();
                        }
                        m_vertexArray_face[vertexCount] = childVertexArray[0];
                        m_vertexArray_face[vertexCount + 1] = childVertexArray[1];
                        m_vertexArray_face[vertexCount + 2] = childVertexArray[2];

                        // Indices point at the vertices just written, offset by the running count,
                        // so with vertexCount 9 a triangle gets indices 9, 10 and 11.
                        m_indexArray_face[indexCountForFace] = vertexCount;
                        m_indexArray_face[indexCountForFace + 1] = vertexCount + 1;
                        m_indexArray_face[indexCountForFace + 2] = vertexCount + 2;

                        vertexCount += 3;
                        indexCountForFace += 3;
                    }
                    else
                    {
                        if (coloredVertexCount + 3 > MaxVertexCountForArray
                            || indexCountForColoredFace + 3 > MaxVertexCountForArray)
                        {
                            CopyIntoNewDividingPart();
                        }
                        m_vertexArray_coloredface[coloredVertexCount] = childVertexArray[0];
                        m_vertexArray_coloredface[coloredVertexCount + 1] = childVertexArray[1];
                        m_vertexArray_coloredface[coloredVertexCount + 2] = childVertexArray[2];

                        m_indexArray_coloredface[indexCountForColoredFace] = coloredVertexCount;
                        m_indexArray_coloredface[indexCountForColoredFace + 1] = coloredVertexCount + 1;
                        m_indexArray_coloredface[indexCountForColoredFace + 2] = coloredVertexCount + 2;

                        // Every vertex of a colored triangle records the primitive's color code,
                        // which MeshForColoredFace later turns into a vertex color.
                        m_colorArray_coloredface[coloredVertexCount] = primitive.ColorCode;
                        m_colorArray_coloredface[coloredVertexCount + 1] = primitive.ColorCode;
                        m_colorArray_coloredface[coloredVertexCount + 2] = primitive.ColorCode;

                        coloredVertexCount += 3;
                        indexCountForColoredFace += 3;
                    }
                }
                else if (primitive is LDrawQuad)
                {
                    if (primitive.ColorCode == 16)
                    {
                        if (vertexCount + 4 > MaxVertexCountForArray
                            || indexCountForFace + 6 > MaxVertexCountForArray)
                        {
                            CopyIntoNewDividingPart();
                        }
                        m_vertexArray_face[vertexCount] = childVertexArray[0];
                        m_vertexArray_face[vertexCount + 1] = childVertexArray[1];
                        m_vertexArray_face[vertexCount + 2] = childVertexArray[2];
                        m_vertexArray_face[vertexCount + 3] = childVertexArray[3];

                        // A quad v0 to v3 becomes the triangles (v0, v1, v2) and (v2, v3, v0);
                        // with vertexCount 10 the indices are 10, 11, 12, 12, 13, 10.
                        m_indexArray_face[indexCountForFace] = vertexCount;
                        m_indexArray_face[indexCountForFace + 1] = vertexCount + 1;
                        m_indexArray_face[indexCountForFace + 2] = vertexCount + 2;
                        m_indexArray_face[indexCountForFace + 3] = vertexCount + 2;
                        m_indexArray_face[indexCountForFace + 4] = vertexCount + 3;
                        m_indexArray_face[indexCountForFace + 5] = vertexCount;

                        vertexCount += 4;
                        indexCountForFace += 6;
                    }
                    else
                    {
                        if (coloredVertexCount + 4 > MaxVertexCountForArray
                            || indexCountForColoredFace + 6 > MaxVertexCountForArray)
                        {
                            CopyIntoNewDividingPart();
                        }
                        m_vertexArray_coloredface[coloredVertexCount] = childVertexArray[0];
                        m_vertexArray_coloredface[coloredVertexCount + 1] = childVertexArray[1];
                        m_vertexArray_coloredface[coloredVertexCount + 2] = childVertexArray[2];
                        m_vertexArray_coloredface[coloredVertexCount + 3] = childVertexArray[3];

                        m_colorArray_coloredface[coloredVertexCount] = primitive.ColorCode;
                        m_colorArray_coloredface[coloredVertexCount + 1] = primitive.ColorCode;
                        m_colorArray_coloredface[coloredVertexCount + 2] = primitive.ColorCode;
                        m_colorArray_coloredface[coloredVertexCount + 3] = primitive.ColorCode;

                        m_indexArray_coloredface[indexCountForColoredFace] = coloredVertexCount;
                        m_indexArray_coloredface[indexCountForColoredFace + 1] = coloredVertexCount + 1;
                        m_indexArray_coloredface[indexCountForColoredFace + 2] = coloredVertexCount + 2;
                        m_indexArray_coloredface[indexCountForColoredFace + 3] = coloredVertexCount + 2;
                        m_indexArray_coloredface[indexCountForColoredFace + 4] = coloredVertexCount + 3;
                        m_indexArray_coloredface[indexCountForColoredFace + 5] = coloredVertexCount;

                        coloredVertexCount += 4;
                        indexCountForColoredFace += 6;
                    }
                }
                else if (primitive is LDrawPart)
                {
                    LDrawPart part = primitive as LDrawPart;
                    LDrawModel m = part.Model;
                    if (m == null)
                    {
                        continue;
                    }

                    if (!m.IsOptimized)
                    {
                        m.optimize(useMainPool);
                    }

                    // A child whose model already has Mesh objects is kept as a separate part;
                    // none of its geometry is copied here.
                    if (m.meshForFace != null || m.meshForColoredFace != null || m.meshForEdge != null)
                    {
                        //	if previous part created mesh, this part should create divided part
                        subPartsForDividingVertex.Add(part);
                        continue;
                    }

                    // Child geometry is brought into this model's space with the part's transform
                    // matrix.
                    Matrix4x4 mat = part.TransformMatrix;
                    childEdgeVertexList = m.m_vertexArray_edge;
                    childEdgeIndexList = m.m_indexArray_edge;

                    childVertexList = m.m_vertexArray_face;
                    childTriangleIndexList = m.m_indexArray_face;

                    childColoredVertexList = m.m_vertexArray_coloredface;
                    childColoredTriangleIndexList = m.m_indexArray_coloredface;
                    childColoredColorList = m.m_colorArray_coloredface;

                    bool willCreateNewPart = false;

                    // The whole-child fit check uses the lower MaxVertexCount. The child's faces
                    // go to the face buffers for color 16 and to the colored-face buffers
                    // otherwise, so they are checked against those counts; edges and the child's
                    // own colored faces are checked next. With 58000 face vertices collected, a
                    // child with 3000 face vertices would exceed 60000, so the collected data is
                    // split off first.
                    if (part.ColorCode == 16)
                    {
                        if (childVertexList != null
                            && vertexCount + childVertexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                        else if (childTriangleIndexList != null
                                 && indexCountForFace + childTriangleIndexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                    }
                    else
                    {
                        if (childVertexList != null
                            && coloredVertexCount + childVertexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                        else if (childTriangleIndexList != null
                                 && indexCountForColoredFace + childTriangleIndexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                    }
                    if (willCreateNewPart == false)
                    {
                        if (childEdgeVertexList != null
                            && vertexCountForEdge + childEdgeVertexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                        else if (childEdgeIndexList != null
                                 && vertexCountForEdge + childEdgeIndexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                        else if (childColoredVertexList != null
                                 && coloredVertexCount + childColoredVertexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                        else if (childColoredTriangleIndexList != null
                                 && indexCountForColoredFace + childColoredTriangleIndexList.Length > MaxVertexCount)
                        {
                            willCreateNewPart = true;
                        }
                    }

                    if (willCreateNewPart)
                    {
                        CopyIntoNewDividingPart();
                    }

                    if (childEdgeVertexList != null)
                    {
                        for (int child = 0; child < childEdgeVertexList.Length; child++)
                        {
                            m_vertexArray_edge[vertexCountForEdge + child] = mat.MultiplyPoint3x4(childEdgeVertexList[child]);
                        }
                        // Child edge indices are offset by the edge count as it stood before the
                        // child's vertices were added.
                        for (int indexing = 0; indexing < childEdgeIndexList.Length; indexing++)
                        {
                            m_indexArray_edge[vertexCountForEdge + indexing] = vertexCountForEdge + childEdgeIndexList[indexing];
                        }
                        vertexCountForEdge += childEdgeVertexList.Length;
                    }

                    if (childVertexList != null)
                    {
                        int partColorCode = part.ColorCode;
                        Vector3[] parentVertexList;
                        int[] parentIndexList;
                        int parentVertexCount, parentTriangleCount;

                        // The part's color picks the target buffers: 16 merges the child's faces
                        // into the face buffers, which inherit color; any other color puts them in
                        // the colored buffers with that color.
                        if (partColorCode == 16)
                        {
                            parentVertexList = m_vertexArray_face;
                            parentIndexList = m_indexArray_face;
                            parentVertexCount = vertexCount;
                            parentTriangleCount = indexCountForFace;
                        }
                        else
                        {
                            parentVertexList = m_vertexArray_coloredface;
                            parentIndexList = m_indexArray_coloredface;
                            parentVertexCount = coloredVertexCount;
                            parentTriangleCount = indexCountForColoredFace;
                        }

                        for (int child = 0; child < childVertexList.Length; child++)
                        {
                            parentVertexList[parentVertexCount + child] = mat.MultiplyPoint3x4(childVertexList[child]);
                        }

                        // Child triangle indices are offset by the target vertex count as it stood
                        // before the child was added. An inverted part writes each triangle as C,
                        // B, A, which reverses the winding so the front side is kept after a
                        // mirroring transform.
                        for (int indexing = 0; indexing < childTriangleIndexList.Length; indexing += 3)
                        {
                            indexA = parentVertexCount + childTriangleIndexList[indexing];
                            indexB = parentVertexCount + childTriangleIndexList[indexing + 1];
                            indexC = parentVertexCount + childTriangleIndexList[indexing + 2];

                            if (part.IsInverted)
                            {
                                parentIndexList[parentTriangleCount + indexing] = indexC;
                                parentIndexList[parentTriangleCount + indexing + 1] = indexB;
                                parentIndexList[parentTriangleCount + indexing + 2] = indexA;
                            }
                            else
                            {
                                parentIndexList[parentTriangleCount + indexing] = indexA;
                                parentIndexList[parentTriangleCount + indexing + 1] = indexB;
                                parentIndexList[parentTriangleCount + indexing + 2] = indexC;
                            }
                        }

                        if (partColorCode == 16)
                        {
                            vertexCount += childVertexList.Length;
                            indexCountForFace += childTriangleIndexList.Length;
                        }
                        else
                        {
                            // Only the colored buffers need per-vertex color codes, and every
                            // vertex gets the part's color.
                            for (int child = 0; child < childVertexList.Length; child++)
                            {
                                m_colorArray_coloredface[coloredVertexCount + child] = partColorCode;
                            }
                            coloredVertexCount += childVertexList.Length;
                            indexCountForColoredFace += childTriangleIndexList.Length;
                        }
                    }

                    // The child's own colored faces keep their own color codes whatever the part's
                    // color is, and follow the same offset and winding rule.
                    if (childColoredVertexList != null && childColoredVertexList.Length > 0)
                    {
                        for (int child = 0; child < childColoredVertexList.Length; child++)
                        {
                            m_vertexArray_coloredface[coloredVertexCount + child] = mat.MultiplyPoint3x4(childColoredVertexList[child]);
                        }

                        for (int indexing = 0; indexing < childColoredTriangleIndexList.Length; indexing += 3)
                        {
                            indexA = coloredVertexCount + childColoredTriangleIndexList[indexing];
                            indexB = coloredVertexCount + childColoredTriangleIndexList[indexing + 1];
                            indexC = coloredVertexCount + childColoredTriangleIndexList[indexing + 2];

                            if (part.IsInverted)
                            {
                                m_indexArray_coloredface[indexCountForColoredFace + indexing] = indexC;
                                m_indexArray_coloredface[indexCountForColoredFace + indexing + 1] = indexB;
                                m_indexArray_coloredface[indexCountForColoredFace + indexing + 2] = indexA;
                            }
                            else
                            {
                                m_indexArray_coloredface[indexCountForColoredFace + indexing] = indexA;
                                m_indexArray_coloredface[indexCountForColoredFace + indexing + 1] = indexB;
                                m_indexArray_coloredface[indexCountForColoredFace + indexing + 2] = indexC;
                            }
                        }

                        for (int indexing = 0; indexing < childColoredColorList.Length; indexing++)
                        {
                            m_colorArray_coloredface[coloredVertexCount + indexing] = childColoredColorList[indexing];
                        }

                        coloredVertexCount += childColoredVertexList.Length;
                        indexCountForColoredFace += childColoredTriangleIndexList.Length;
                    }

                    // The child's own split-off parts are carried up. Each is rebuilt as a new
                    // part with the child's matrix applied on the left, so a child at matrix M
                    // holding a divided part at N gives a new part at M * N. Its inverted flag is
                    // toggled when the child is inverted, and color 16 becomes the child's color.
                    for (int sub = 0; sub < part.Model.subPartsForDividingVertex.Count; sub++)
                    {
                        LDrawPart newSubPart = new LDrawPart(part.Model.subPartsForDividingVertex[sub], false, null, true);
                        newSubPart.TransformMatrix = (mat * newSubPart.TransformMatrix);
                        if (part.IsInverted)
                        {
                            newSubPart.IsInverted = !newSubPart.IsInverted;
                        }
                        subPartsForDividingVertex.Add(newSubPart);

                        if (newSubPart.ColorCode == 16)
                        {
                            newSubPart.ColorCode = part.ColorCode;
                        }
                    }
                }
            }
        }

        #region Trim excess faces

        // Arrays longer than what was written are copied into arrays of exact length, so later
        // mesh building sees no trailing default entries. Each vertex array is trimmed together
        // with its index array, and with its color array for colored faces.
        if ((m_vertexArray_edge != null ? m_vertexArray_edge.Length : 0) != vertexCountForEdge)
        {
            Vector3[] new_vertexArray_edge = new Vector3[vertexCountForEdge];
            int[] new_indexArray_edge = new int[vertexCountForEdge];
            Array.Copy(m_vertexArray_edge, new_vertexArray_edge, vertexCountForEdge);
            Array.Copy(m_indexArray_edge, new_indexArray_edge, vertexCountForEdge);
            m_vertexArray_edge = new_vertexArray_edge;
            m_indexArray_edge = new_indexArray_edge;
        }

        if ((m_vertexArray_face != null ? m_vertexArray_face.Length : 0) != vertexCount)
        {
            Vector3[] new_vertexArray_face = new Vector3[vertexCount];
            int[] new_indexArray_face = new int[indexCountForFace];
            Array.Copy(m_vertexArray_face, new_vertexArray_face, vertexCount);
            Array.Copy(m_indexArray_face, new_indexArray_face, indexCountForFace);
            m_vertexArray_face = new_vertexArray_face;
            m_indexArray_face = new_indexArray_face;
        }

        if ((m_vertexArray_coloredface != null ? m_vertexArray_coloredface.Length : 0) != coloredVertexCount)
        {
            Vector3[] new_vertexArray_coloredface = new Vector3[coloredVertexCount];
            int[] new_indexArray_coloredface = new int[indexCountForColoredFace];
            int[] new_colorArray_coloredface = new int[coloredVertexCount];
            Array.Copy(m_vertexArray_coloredface, new_vertexArray_coloredface, coloredVertexCount);
            Array.Copy(m_indexArray_coloredface, new_indexArray_coloredface, indexCountForColoredFace);
            Array.Copy(m_colorArray_coloredface, new_colorArray_coloredface, coloredVertexCount);
            m_vertexArray_coloredface = new_vertexArray_coloredface;
            m_indexArray_coloredface = new_indexArray_coloredface;
            m_colorArray_coloredface = new_colorArray_coloredface;
        }
        #endregion
    }

    public bool compare(LDrawModel other)
    {
        // Structural equality: the same number of steps, and in each step the same number of
        // primitives, compared pair by pair. Every primitive must be a part on both sides, so any
        // line, face or comment makes the models differ. Submodel children are compared
        // recursively and other children by PartName; color codes and transform matrices must also
        // match. Two models with no steps compare equal.
        if (this.steps.Count != other.steps.Count)
        {
            return false;
        }
        for (int i = 0; i < this.steps.Count; ++i)
        {
            LDrawStep thisStep = this.steps[i];
            LDrawStep otherStep = other.steps[i];
            if (thisStep.SubPrimitives.Count != otherStep.SubPrimitives.Count)
            {
                return false;
            }
            for (int j = 0; j < thisStep.SubPrimitives.Count; ++j)
            {
                LDrawPrimitive thisPrimitive = thisStep.SubPrimitives[j];
                LDrawPrimitive otherPrimitive = otherStep.SubPrimitives[j];
                if (thisPrimitive is LDrawPart && otherPrimitive is LDrawPart)
                {
                    LDrawPart thisPart = thisPrimitive as LDrawPart;
                    LDrawPart otherPart = otherPrimitive as LDrawPart;
                    if (thisPart.Model.IsSubModel == otherPart.Model.IsSubModel)
                    {
                        if (thisPart.Model.IsSubModel)
                        {
                            if (!thisPart.Model.compare(otherPart.Model))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (thisPart.PartName != otherPart.PartName)
                            {
                                return false;
                            }
                        }
                        if (thisPart.ColorCode != otherPart.ColorCode)
                        {
                            return false;
                        }

                        if (thisPart.TransformMatrix != otherPart.TransformMatrix)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }

    static readonly ProfilerMarker s_ProfilerMarkerOptimize = new ProfilerMarker("LDrawModel.optimize");
    static readonly ProfilerMarker s_ProfilerMarkerOptimizeResetPools = new ProfilerMarker("LDrawModel.optimize - ResetPools");
    public void optimize(bool useMainPool)
    {
        // Turns a leaf model into flat arrays once; already optimized models and models drawn as
        // submodels return immediately. With an atlas the atlas path runs. Otherwise mesh
        // smoothing runs when it is forced or the library mode is 3 or above, and the simple path
        // runs in all other cases, with its exceptions logged under the file name instead of
        // thrown. The pools selected by useMainPool are reset after the chosen path returns.
        using (s_ProfilerMarkerOptimize.Auto())
        {
            if (isOptimized || IsRenderedAsSubModel)
            {
                return;
            }

            if (Atlas != null)
            {
                optimizeWithAtlas(useMainPool);
            }
            else if (forcedMeshSmooth || LDrawPathLibrary.Instance.LibraryMode >= 3)
            {
                optimize_meshSmooth(useMainPool);
            }
            else
            {
                try
                {
                    optimize_simple(useMainPool);
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Failed to optimize: " + fileName, e));
                }
            }

            using (s_ProfilerMarkerOptimizeResetPools.Auto())
            {
                VertexPool.GetPool(useMainPool).Reset();
                FacePool.GetPool(useMainPool).Reset();
                EdgePool.GetPool(useMainPool).Reset();
            }
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerOptimizeSimple = new ProfilerMarker("LDrawModel.optimize_simple");
    private void optimize_simple(bool useMainPool)
    {
        // Collects geometry into a fresh divided-part list, then gives each divided part a
        // sequence suffix and, with LOD1, registers it in the LOD1 library under that name. With
        // FileName "a.dat", a divided part created while the list is empty is named
        // "a.dat_0_divided" and renamed "a.dat_0_divided_0". Listed parts that only kept their
        // meshes keep their names and do not advance the counter. Bounds are computed last because
        // they include the divided parts.
        using (s_ProfilerMarkerOptimizeSimple.Auto())
        {
            subPartsForDividingVertex = new List<LDrawPart>();
            collectFacesAndLines(useMainPool);

            int dividedModelIndex = 0;
            foreach (LDrawPart part in subPartsForDividingVertex)
            {
                if (part.Model.isDividedModel)
                {
                    part.PartName = part.PartName + "_" + (dividedModelIndex++).ToString();
                    if (useLOD1)
                    {
                        ModelLibrary.Instance.addModelToLOD1Library(part.PartName, part.Model);
                    }
                }
            }
            calculateInitialBound();
            isOptimized = true;

            forcedMeshSmooth = false;
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerCalculateInitialBound = new ProfilerMarker("LDrawModel.calculateInitialBound");
    private void calculateInitialBound()
    {
        // Computes the model's axis-aligned box from its own face and colored-face vertices, from
        // the vertices of its divided parts transformed by their matrices, and from the corner
        // points of the other listed parts; edge vertices are not included. min and max start at
        // the origin and are seeded only by the first own or divided vertex, so when there is
        // none, the origin ends up inside the box.
        using (s_ProfilerMarkerCalculateInitialBound.Auto())
        {
            //	get whole model's bounds including child models.
            List<Vector3[]> vertexListArray = new List<Vector3[]>(2 + subPartsForDividingVertex.Count * 2);
            if (m_vertexArray_face != null)
            {
                vertexListArray.Add(m_vertexArray_face);
            }
            if (m_vertexArray_coloredface != null)
            {
                vertexListArray.Add(m_vertexArray_coloredface);
            }
            foreach (LDrawPart part in subPartsForDividingVertex)
            {
                if (part.Model.isDividedModel)
                {
                    if (part.Model.m_vertexArray_face != null)
                    {
                        Vector3[] transformedVertices = new Vector3[part.Model.m_vertexArray_face.Length];

                        for (int j = 0; j < part.Model.m_vertexArray_face.Length; j++)
                        {
                            transformedVertices[j] = part.TransformMatrix.MultiplyPoint3x4(part.Model.m_vertexArray_face[j]);
                        }
                        vertexListArray.Add(transformedVertices);
                    }
                    if (part.Model.m_vertexArray_coloredface != null)
                    {
                        Vector3[] transformedVertices = new Vector3[part.Model.m_vertexArray_coloredface.Length];

                        for (int j = 0; j < part.Model.m_vertexArray_coloredface.Length; j++)
                        {
                            transformedVertices[j] = part.TransformMatrix.MultiplyPoint3x4(part.Model.m_vertexArray_coloredface[j]);
                        }
                        vertexListArray.Add(transformedVertices);
                    }
                }
            }

            Vector3 minVector = Vector3.zero;
            Vector3 maxVector = Vector3.zero;
            bool firstCheckevertices = true;
            for (int listIndex = 0; listIndex < vertexListArray.Count; listIndex++)
            {
                Vector3[] vertices = vertexListArray[listIndex];
                for (int i = 0; i < vertices.Length; i++)
                {
                    if (firstCheckevertices)
                    {
                        minVector = vertices[i];
                        maxVector = vertices[i];
                        firstCheckevertices = false;
                    }
                    else
                    {
                        if (vertices[i].x < minVector.x)
                        {
                            minVector.x = vertices[i].x;
                        }
                        if (vertices[i].y < minVector.y)
                        {
                            minVector.y = vertices[i].y;
                        }
                        if (vertices[i].z < minVector.z)
                        {
                            minVector.z = vertices[i].z;
                        }
                        if (vertices[i].x > maxVector.x)
                        {
                            maxVector.x = vertices[i].x;
                        }
                        if (vertices[i].y > maxVector.y)
                        {
                            maxVector.y = vertices[i].y;
                        }
                        if (vertices[i].z > maxVector.z)
                        {
                            maxVector.z = vertices[i].z;
                        }
                    }
                }
            }

            foreach (LDrawPart part in subPartsForDividingVertex)
            {
                if (!part.Model.isDividedModel)
                {
                    Vector3 partMin = part.getLeftTopNearCorner();
                    Vector3 partMax = part.getRightBottomFarCorner();
                    if (minVector.x > partMin.x)
                    {
                        minVector.x = partMin.x;
                    }
                    if (minVector.y > partMin.y)
                    {
                        minVector.y = partMin.y;
                    }
                    if (minVector.z > partMin.z)
                    {
                        minVector.z = partMin.z;
                    }
                    if (maxVector.x < partMax.x)
                    {
                        maxVector.x = partMax.x;
                    }
                    if (maxVector.y < partMax.y)
                    {
                        maxVector.y = partMax.y;
                    }
                    if (maxVector.z < partMax.z)
                    {
                        maxVector.z = partMax.z;
                    }
                }
            }

            // min (-1, -2, -3) and max (1, 2, 3) give center (0, 0, 0) and size (2, 4, 6); corner
            // 0 is then (-1, -2, -3) and corner 6 is (1, 2, 3).
            Vector3 modelCenter = (minVector + maxVector) / 2;
            Vector3 modelSize = maxVector - minVector;
            cachedBounds = new Bounds(modelCenter, modelSize);

            //	cache bounding box vertices
            boundsVertices = new Vector3[8];
            Vector3 halfSize = cachedBounds.size / 2;
            boundsVertices[0] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
            boundsVertices[1] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
            boundsVertices[2] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
            boundsVertices[3] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
            boundsVertices[4] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);
            boundsVertices[5] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
            boundsVertices[6] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
            boundsVertices[7] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);

            isValidBounds = true;
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerOptimizeWithAtlas = new ProfilerMarker("LDrawModel.optimizeWithAtlas");
    private void optimizeWithAtlas(bool useMainPool)
    {
        // Same framing as optimize_simple, except that geometry collection is handed to the
        // atlas's OptimizeMode, which receives this model.
        using (s_ProfilerMarkerOptimizeWithAtlas.Auto())
        {
            subPartsForDividingVertex = new List<LDrawPart>();
            Atlas.OptimizeMode(this, useMainPool);

            int dividedModelIndex = 0;
            foreach (LDrawPart part in subPartsForDividingVertex)
            {
                if (part.Model.isDividedModel)
                {
                    part.PartName = part.PartName + "_" + (dividedModelIndex++).ToString();
                    if (useLOD1)
                    {
                        ModelLibrary.Instance.addModelToLOD1Library(part.PartName, part.Model);
                    }
                }
            }

            calculateInitialBound();
            isOptimized = true;

            forcedMeshSmooth = false;
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerOptimizeMeshSmooth = new ProfilerMarker("LDrawModel.optimize_meshSmooth");
    static readonly ProfilerMarker s_ProfilerMarkerOptimizeMeshSmoothSmoothing = new ProfilerMarker("LDrawModel.optimize_meshSmooth - Smoothing");
    static readonly ProfilerMarker s_ProfilerMarkerOptimizeMeshSmoothAdd = new ProfilerMarker("LDrawModel.optimize_meshSmooth - AddToModelLibrary");
    static readonly ProfilerMarker s_ProfilerMarkerOptimizeMeshSmoothCreateVertexArrays = new ProfilerMarker("LDrawModel.optimize_meshSmooth - CreateVertexArrays");
    private unsafe void optimize_meshSmooth(bool useMainPool)
    {
        // Smoothing path: geometry is gathered into native lists of VertexData, MergeVerticesJob
        // merges vertices using a 0.001 cell size and, for faces, the normal threshold, and the
        // merged data is copied back into the managed m_ arrays. Every native list is Persistent
        // and is disposed by its using declaration when the method returns.
        using (s_ProfilerMarkerOptimizeMeshSmooth.Auto())
        {
            subPartsForDividingVertex = new List<LDrawPart>();

            // 16384 is only the starting capacity; the lists grow as CollectFacesAndLines adds to
            // them.
            using var combinedTriangleVertexPositions = new NativeList<VertexData>(16384, Allocator.Persistent);
            using var combinedTriangleIndices = new NativeList<int>(16384, Allocator.Persistent);

            using var combinedColoredTriangleVertexPositions = new NativeList<VertexData>(16384, Allocator.Persistent);
            using var combinedColoredTriangleIndices = new NativeList<int>(16384, Allocator.Persistent);

            using var combinedEdgeVertexPositions = new NativeList<VertexData>(16384, Allocator.Persistent);
            using var combinedEdgeIndices = new NativeList<int>(16384, Allocator.Persistent);

            CollectFacesAndLines(
                combinedTriangleVertexPositions, combinedTriangleIndices,
                combinedColoredTriangleVertexPositions, combinedColoredTriangleIndices,
                combinedEdgeVertexPositions, combinedEdgeIndices,
                useMainPool);

            // Each merged list is given capacity for every combined vertex of its kind.
            using var mergedTriangleVertices = new NativeList<VertexData>(combinedTriangleVertexPositions.Length, Allocator.Persistent);

            using var mergedColoredTriangleVertices = new NativeList<VertexData>(combinedColoredTriangleVertexPositions.Length, Allocator.Persistent);

            using var mergedEdgeVertices = new NativeList<VertexData>(combinedEdgeVertexPositions.Length, Allocator.Persistent);

            static void CreateJob(NativeList<VertexData> originalVertices, NativeList<int> indices, NativeList<VertexData> mergedVertices, bool skipNormalCheck)
            {
                // Run executes the job synchronously on the calling thread, so its results are
                // ready when CreateJob returns. Indices is an AsArray view over the index list's
                // own buffer, not a copy, so whatever the job writes there is what gets copied out
                // below; this is also why the index arrays are sized from the combined lists.
                new MergeVerticesJob
                {
                    OriginalVertices = originalVertices.AsArray(),
                    Indices = indices.AsArray(),
                    MergedVertices = mergedVertices,
                    CellSize = 0.001f,
                    MergeDotThreshold = VECTOR_MERGE_DOT_VALUE,
                    SkipNormalCheck = skipNormalCheck,
                }.Run();
            }

            using (s_ProfilerMarkerOptimizeMeshSmoothSmoothing.Auto())
            {
                CreateJob(combinedTriangleVertexPositions, combinedTriangleIndices, mergedTriangleVertices, skipNormalCheck: false);
                CreateJob(combinedColoredTriangleVertexPositions, combinedColoredTriangleIndices, mergedColoredTriangleVertices, skipNormalCheck: false);
                CreateJob(combinedEdgeVertexPositions, combinedEdgeIndices, mergedEdgeVertices, skipNormalCheck: true); // specialised implementation that skips normals
            }

            using (s_ProfilerMarkerOptimizeMeshSmoothAdd.Auto())
            {
                // Divided parts in the list are renamed and registered as in optimize_simple.
                int dividedModelIndex = 0;
                foreach (LDrawPart part in subPartsForDividingVertex)
                {
                    if (part.Model.isDividedModel)
                    {
                        part.PartName = part.PartName + "_" + (dividedModelIndex++).ToString();
                        if (useLOD1)
                        {
                            ModelLibrary.Instance.addModelToLOD1Library(part.PartName, part.Model);
                        }
                    }
                }
            }

            using (s_ProfilerMarkerOptimizeMeshSmoothCreateVertexArrays.Auto())
            {
                // MemCpyStride reads one 12-byte float3 field from each VertexData record,
                // stepping sizeof(VertexData) bytes through the source and 12 bytes through the
                // Vector3 destination, which has the same layout; 1000 merged vertices write 12000
                // bytes. fixed pins each managed array while it is copied.
                m_vertexArray_edge = new Vector3[mergedEdgeVertices.Length];
                m_indexArray_edge = new int[combinedEdgeIndices.Length]; // NOTE, index array count matches combined index count.

                m_vertexArray_face = new Vector3[mergedTriangleVertices.Length];
                m_indexArray_face = new int[combinedTriangleIndices.Length]; // NOTE, index array count matches combined index count.
                m_uvArray_face = new Vector3[mergedTriangleVertices.Length];

                m_vertexArray_coloredface = new Vector3[mergedColoredTriangleVertices.Length];
                m_indexArray_coloredface = new int[combinedColoredTriangleIndices.Length]; // NOTE, index array count matches combined index count.
                m_uvArray_coloredface = new Vector3[mergedColoredTriangleVertices.Length];
                m_colorArray_coloredface = new int[mergedColoredTriangleVertices.Length];

                // NOTE: Edges don't have colors

                fixed (Vector3* vertices = m_vertexArray_edge)
                {
                    UnsafeUtility.MemCpyStride(
                        vertices,
                        sizeof(Vector3),
                        (byte*)mergedEdgeVertices.GetUnsafePtr() + VertexData.OffsetOfPosition,
                        sizeof(VertexData),
                        sizeof(float3),
                        mergedEdgeVertices.Length);
                }
                fixed (int* indices = m_indexArray_edge)
                {
                    UnsafeUtility.MemCpy(
                        indices,
                        combinedEdgeIndices.GetUnsafePtr(),
                        4 * combinedEdgeIndices.Length);
                }

                fixed (Vector3* vertices = m_vertexArray_face)
                fixed (Vector3* uvs = m_uvArray_face)
                {
                    UnsafeUtility.MemCpyStride(
                        vertices,
                        sizeof(Vector3),
                        (byte*)mergedTriangleVertices.GetUnsafePtr() + VertexData.OffsetOfPosition,
                        sizeof(VertexData),
                        sizeof(float3),
                        mergedTriangleVertices.Length);
                    // The normal field is copied into m_uvArray_face, so in this path the uv array
                    // holds per-vertex normals.
                    UnsafeUtility.MemCpyStride(
                        uvs,
                        sizeof(Vector3),
                        (byte*)mergedTriangleVertices.GetUnsafePtr() + VertexData.OffsetOfNormal,
                        sizeof(VertexData),
                        sizeof(float3),
                        mergedTriangleVertices.Length);
                }
                fixed (int* indices = m_indexArray_face)
                {
                    // Indices are copied as raw 4-byte ints, four bytes times the index count.
                    UnsafeUtility.MemCpy(
                        indices,
                        combinedTriangleIndices.GetUnsafePtr(),
                        4 * combinedTriangleIndices.Length);
                }

                fixed (Vector3* vertices = m_vertexArray_coloredface)
                fixed (Vector3* uvs = m_uvArray_coloredface)
                fixed (int* colors = m_colorArray_coloredface)
                {
                    UnsafeUtility.MemCpyStride(
                        vertices,
                        sizeof(Vector3),
                        (byte*)mergedColoredTriangleVertices.GetUnsafePtr() + VertexData.OffsetOfPosition,
                        sizeof(VertexData),
                        sizeof(float3),
                        mergedColoredTriangleVertices.Length);
                    UnsafeUtility.MemCpyStride(
                        uvs,
                        sizeof(Vector3),
                        (byte*)mergedColoredTriangleVertices.GetUnsafePtr() + VertexData.OffsetOfNormal,
                        sizeof(VertexData),
                        sizeof(float3),
                        mergedColoredTriangleVertices.Length);
                    // Color codes are 4-byte ints read at OffsetOfColorCode from each record.
                    UnsafeUtility.MemCpyStride(
                        colors,
                        4,
                        (byte*)mergedColoredTriangleVertices.GetUnsafePtr() + VertexData.OffsetOfColorCode,
                        sizeof(VertexData),
                        4,
                        mergedColoredTriangleVertices.Length);
                }
                fixed (int* indices = m_indexArray_coloredface)
                {
                    UnsafeUtility.MemCpy(
                        indices,
                        combinedColoredTriangleIndices.GetUnsafePtr(),
                        4 * combinedColoredTriangleIndices.Length);
                }
            }

            calculateInitialBound();
            isOptimized = true;

            forcedMeshSmooth = false;
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerCreateDividingPart = new ProfilerMarker("LDrawModel.CreateDividingPart");
    public LDrawPart CreateDividingPart()
    {
        // Creates an empty holder part for overflow geometry and appends it to
        // subPartsForDividingVertex, which must already exist. Its model is marked parsed,
        // optimized and divided, so IsFullyLoaded and optimize treat it as finished, and it shares
        // this model's Atlas. The name comes from FileName and the current list length: with two
        // parts listed it is "a.dat_2_divided".
        using (s_ProfilerMarkerCreateDividingPart.Auto())
        {
            LDrawPart part = new LDrawPart();
            part.PartName = FileName + "_" + subPartsForDividingVertex.Count.ToString() + "_divided";
            LDrawModel model = new LDrawModel();
            model.FileName = part.PartName;
            model.IsParsed = true;
            model.isOptimized = true;
            model.isDividedModel = true;
            model.Atlas = Atlas;
            part.Model = model;
            subPartsForDividingVertex.Add(part);
            return part;
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerCreateDividingPartForChildPart = new ProfilerMarker("LDrawModel.CreateDividingPartForChildPart");
    private void CreateDividingPartForChildPart(LDrawPart childPart,
                                                ref Vector3[] childEdgeVertexList, ref Vector3[] childVertexList, ref Vector3[] childNormalList, ref Vector3[] childColoredVertexList, ref Vector3[] childColoredNormalList, ref int[] childColoredColorList,
                                                ref int[] childEdgeIndexList, ref int[] childTriangleIndexList, ref int[] childColoredTriangleIndexList)
    {
        // Moves one child's geometry into two new divided parts and sets the ref arrays it copied
        // to null, so the caller sees them as used up. The first part gets the child's face
        // vertices, indices and normals in colored-face arrays, with every vertex given the child
        // part's color, plus the child's edges when present. The second gets the child's
        // colored-face data with its own colors. The face and colored-face arrays must not be
        // null.
        using (s_ProfilerMarkerCreateDividingPartForChildPart.Auto())
        {
            int coloredVertexCount = childColoredVertexList == null ? 0 : childColoredVertexList.Length;
            int vertexCount = childVertexList == null ? 0 : childVertexList.Length;
            Debug.Log(string.Format("{0}: vertex+coloredVertex = {1}", childPart.PartName, vertexCount + coloredVertexCount));
            LDrawPart newDividingPart = CreateDividingPart();

            newDividingPart.Model.m_vertexArray_coloredface = new Vector3[childVertexList.Length];
            newDividingPart.Model.m_indexArray_coloredface = new int[childTriangleIndexList.Length];
            newDividingPart.Model.m_uvArray_coloredface = new Vector3[childNormalList.Length];
            newDividingPart.Model.m_colorArray_coloredface = new int[childVertexList.Length];

            Array.Copy(childVertexList, newDividingPart.Model.m_vertexArray_coloredface, childVertexList.Length);
            Array.Copy(childTriangleIndexList, newDividingPart.Model.m_indexArray_coloredface, childTriangleIndexList.Length);
            Array.Copy(childNormalList, newDividingPart.Model.m_uvArray_coloredface, childNormalList.Length);
            for (int i = 0; i < newDividingPart.Model.m_colorArray_coloredface.Length; ++i)
            {
                newDividingPart.Model.m_colorArray_coloredface[i] = childPart.ColorCode;
            }
            childVertexList = null;
            childTriangleIndexList = null;
            childNormalList = null;

            if (childEdgeVertexList != null)
            {
                newDividingPart.Model.m_vertexArray_edge = new Vector3[childEdgeVertexList.Length];
                newDividingPart.Model.m_indexArray_edge = new int[childEdgeIndexList.Length];
                Array.Copy(childEdgeVertexList, newDividingPart.Model.m_vertexArray_edge, childEdgeVertexList.Length);
                Array.Copy(childEdgeIndexList, newDividingPart.Model.m_indexArray_edge, childEdgeIndexList.Length);
                childEdgeVertexList = null;
                childEdgeIndexList = null;
            }

            LDrawPart newColoredDividingPart = CreateDividingPart();

            newColoredDividingPart.Model.m_vertexArray_coloredface = new Vector3[childColoredVertexList.Length];
            newColoredDividingPart.Model.m_indexArray_coloredface = new int[childColoredTriangleIndexList.Length];
            newColoredDividingPart.Model.m_uvArray_coloredface = new Vector3[childColoredNormalList.Length];
            newColoredDividingPart.Model.m_colorArray_coloredface = new int[childColoredColorList.Length];

            Array.Copy(childColoredVertexList, newColoredDividingPart.Model.m_vertexArray_coloredface, childColoredVertexList.Length);
            Array.Copy(childColoredTriangleIndexList, newColoredDividingPart.Model.m_indexArray_coloredface, childColoredTriangleIndexList.Length);
            Array.Copy(childColoredNormalList, newColoredDividingPart.Model.m_uvArray_coloredface, childColoredNormalList.Length);
            Array.Copy(childColoredColorList, newColoredDividingPart.Model.m_colorArray_coloredface, childColoredColorList.Length);

            childColoredVertexList = null;
            childColoredTriangleIndexList = null;
            childColoredNormalList = null;
            childColoredColorList = null;
        }
    }

    static readonly ProfilerMarker s_ProfilerMarkerCreateDividingPartForCurrentVertexData = new ProfilerMarker("LDrawModel.CreateDividingPartForCurrentVertexData");
    private unsafe void CreateDividingPartForCurrentVertexData(NativeList<VertexData> edgeVertexList, NativeList<VertexData> vertexList, NativeList<VertexData> coloredVertexList,
                                                               NativeList<int> edgeIndexList, NativeList<int> triangleIndexList, NativeList<int> coloredTriangleIndexList)
    {
        using (s_ProfilerMarkerCreateDividingPartForCurrentVertexData.Auto())
        {
            // Copies the current contents of the native collection lists into a new divided model,
            // taking positions, normals and color codes field by field from VertexData; normals
            // land in the m_uvArray arrays as in optimize_meshSmooth. All six lists are then
            // cleared, so collection continues from zero.
            LDrawModel dividedModel = CreateDividingPart().Model;

            dividedModel.m_vertexArray_edge = new Vector3[edgeVertexList.Length];
            dividedModel.m_indexArray_edge = new int[edgeIndexList.Length];

            dividedModel.m_vertexArray_face = new Vector3[vertexList.Length];
            dividedModel.m_indexArray_face = new int[triangleIndexList.Length];
            dividedModel.m_uvArray_face = new Vector3[vertexList.Length];

            dividedModel.m_vertexArray_coloredface = new Vector3[coloredVertexList.Length];
            dividedModel.m_indexArray_coloredface = new int[coloredTriangleIndexList.Length];
            dividedModel.m_uvArray_coloredface = new Vector3[coloredVertexList.Length];
            dividedModel.m_colorArray_coloredface = new int[coloredVertexList.Length];

            fixed (Vector3* vertices = dividedModel.m_vertexArray_edge)
            {
                var source = edgeVertexList.GetUnsafePtr();
                UnsafeUtility.MemCpyStride(
                    vertices,
                    sizeof(Vector3),
                    (byte*)source + VertexData.OffsetOfPosition,
                    sizeof(VertexData),
                    sizeof(float3),
                    edgeVertexList.Length);
            }
            fixed (int* indices = dividedModel.m_indexArray_edge)
            {
                UnsafeUtility.MemCpy(
                    indices,
                    edgeIndexList.GetUnsafePtr(),
                    edgeIndexList.Length * 4);
            }

            fixed (Vector3* vertices = dividedModel.m_vertexArray_face)
            fixed (Vector3* uvs = dividedModel.m_uvArray_face)
            {
                var source = vertexList.GetUnsafePtr();
                UnsafeUtility.MemCpyStride(
                    vertices,
                    sizeof(Vector3),
                    (byte*)source + VertexData.OffsetOfPosition,
                    sizeof(VertexData),
                    sizeof(float3),
                    vertexList.Length);
                UnsafeUtility.MemCpyStride(
                    uvs,
                    sizeof(Vector3),
                    (byte*)source + VertexData.OffsetOfNormal,
                    sizeof(VertexData),
                    sizeof(float3),
                    vertexList.Length);
            }
            fixed (int* indices = dividedModel.m_indexArray_face)
            {
                UnsafeUtility.MemCpy(
                    indices,
                    triangleIndexList.GetUnsafePtr(),
                    triangleIndexList.Length * 4);
            }

            fixed (Vector3* vertices = dividedModel.m_vertexArray_coloredface)
            fixed (Vector3* uvs = dividedModel.m_uvArray_coloredface)
            fixed (int* colors = dividedModel.m_colorArray_coloredface)
            {
                var source = coloredVertexList.GetUnsafePtr();
                UnsafeUtility.MemCpyStride(
                    vertices,
                    sizeof(Vector3),
                    (byte*)source + VertexData.OffsetOfPosition,
                    sizeof(VertexData),
                    sizeof(float3),
                    coloredVertexList.Length);
                UnsafeUtility.MemCpyStride(
                    uvs,
                    sizeof(Vector3),
                    (byte*)source + VertexData.OffsetOfNormal,
                    sizeof(VertexData),
                    sizeof(float3),
                    coloredVertexList.Length);
                UnsafeUtility.MemCpyStride(
                    colors,
                    4,
                    (byte*)source + VertexData.OffsetOfColorCode,
                    sizeof(VertexData),
                    4,
                    coloredVertexList.Length);
            }
            fixed (int* indices = dividedModel.m_indexArray_coloredface)
            {
                UnsafeUtility.MemCpy(
                    indices,
                    coloredTriangleIndexList.GetUnsafePtr(),
                    coloredTriangleIndexList.Length * 4);
            }

            // Clear keeps each list's capacity, so collection after the split reuses the same
            // memory.
            edgeVertexList.Clear();
            edgeIndexList.Clear();
            vertexList.Clear();
            triangleIndexList.Clear();
            coloredVertexList.Clear();
            coloredTriangleIndexList.Clear();
        }
    }

    Vector2[] calculateUVs(Vector3[] vertexArray, Mesh mesh)
    {
        // Projects each vertex to a UV using its normal. The branches pick the axis whose normal
        // component is largest, or failing that smallest, and add that axis's coordinate to each
        // of the other two. Normal (1, 0, 0) with vertex (2, 3, 4) gives (3 + 2, 4 + 2) = (5, 6).
        // When no branch matches, such as when all three components are equal, the previous
        // vertex's values are kept, or 0 for the first vertex. Normals are read from the mesh, so
        // RecalculateNormals must run before this.
        Vector2[] uvArray = new Vector2[vertexArray.Length];
        Vector3[] normalArray = mesh.normals;

        Vector3 normal, vertex;
        float x_point = 0;
        float z_point = 0;
        for (int i = 0; i < uvArray.Length; i++)
        {
            normal = normalArray[i];
            vertex = vertexArray[i];

            if (normal.x > normal.y && normal.x > normal.z)
            {
                x_point = vertex.y + vertex.x;
                z_point = vertex.z + vertex.x;
            }
            else if (normal.z > normal.y && normal.z > normal.x)
            {
                x_point = vertex.y + vertex.z;
                z_point = vertex.x + vertex.z;
            }
            else if (normal.x < normal.y && normal.x < normal.z)
            {
                x_point = vertex.y + vertex.x;
                z_point = vertex.z + vertex.x;
            }
            else if (normal.z < normal.y && normal.z < normal.x)
            {
                x_point = vertex.y + vertex.z;
                z_point = vertex.x + vertex.z;
            }
            else if (normal.y > normal.x && normal.y > normal.z)
            {
                x_point = vertex.z + vertex.y;
                z_point = vertex.x + vertex.y;
            }
            else if (normal.y < normal.x && normal.y < normal.z)
            {
                x_point = vertex.z + vertex.y;
                z_point = vertex.x + vertex.y;
            }

            uvArray[i] = new Vector2(x_point, z_point);
        }

        return uvArray;
    }

    private void updateBounds()
    {
        // Recomputes cachedBounds according to the model's kind. A model drawn as a submodel takes
        // the union of its direct child parts' eight-corner boxes, a generated-mesh model takes
        // the face mesh's bounds, and an unoptimized leaf scans its primitives' vertices. An
        // optimized leaf keeps the box calculateInitialBound stored. The corners are then cached
        // and the bounds marked valid; a zero-size result sets isNullModel, which is never cleared
        // here.
        if (IsRenderedAsSubModel)
        {
            Vector3 minVector = Vector3.zero;
            Vector3 maxVector = Vector3.zero;
            Vector3[] verticesList;

            bool firstCheckevertices = true;

            // min and max are seeded from the first corner list found and stay at the origin until
            // then, so a model with no bounded child ends with zero size.
            foreach (LDrawPart part in this.SubLDrawPartsList)
            {
                verticesList = part.getBoundsVertices();
                if (verticesList != null)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if (firstCheckevertices)
                        {
                            minVector = verticesList[0];
                            maxVector = verticesList[0];
                            firstCheckevertices = false;
                        }
                        else
                        {
                            if (verticesList[i].x < minVector.x)
                            {
                                minVector.x = verticesList[i].x;
                            }
                            if (verticesList[i].y < minVector.y)
                            {
                                minVector.y = verticesList[i].y;
                            }
                            if (verticesList[i].z < minVector.z)
                            {
                                minVector.z = verticesList[i].z;
                            }
                            if (verticesList[i].x > maxVector.x)
                            {
                                maxVector.x = verticesList[i].x;
                            }
                            if (verticesList[i].y > maxVector.y)
                            {
                                maxVector.y = verticesList[i].y;
                            }
                            if (verticesList[i].z > maxVector.z)
                            {
                                maxVector.z = verticesList[i].z;
                            }
                        }
                    }
                }
            }

            Vector3 modelCenter = (minVector + maxVector) / 2;

            Vector3 modelSize = maxVector - minVector;

            cachedBounds = new Bounds(modelCenter, modelSize);
        }
        else
        {
            if (IsModelForGeneratedMesh)
            {
                cachedBounds = meshForFace.bounds;
            }
            else  // primitive model or nonoptimized submodel.
            {
                if (!isOptimized)
                {
                    //	get whole model's bounds including child models.
                    Vector3 minVector = Vector3.zero;
                    Vector3 maxVector = Vector3.zero;
                    foreach (LDrawStep step in this.Steps)
                    {
                        foreach (LDrawPrimitive primitive in step.SubPrimitives)
                        {
                            var vertices = primitive.Vertices;
                            if (vertices == null || vertices.Length == 0)
                            {
                                continue;
                            }

                            // Both vectors still at the origin is read as "nothing seen yet", so
                            // the first primitive with vertices seeds them.
                            if (minVector == Vector3.zero && maxVector == Vector3.zero)
                            {
                                minVector = vertices[0];
                                maxVector = vertices[0];
                            }

                            for (int i = 0; i < vertices.Length; i++)
                            {
                                if (vertices[i].x < minVector.x)
                                {
                                    minVector.x = vertices[i].x;
                                }
                                if (vertices[i].y < minVector.y)
                                {
                                    minVector.y = vertices[i].y;
                                }
                                if (vertices[i].z < minVector.z)
                                {
                                    minVector.z = vertices[i].z;
                                }
                                if (vertices[i].x > maxVector.x)
                                {
                                    maxVector.x = vertices[i].x;
                                }
                                if (vertices[i].y > maxVector.y)
                                {
                                    maxVector.y = vertices[i].y;
                                }
                                if (vertices[i].z > maxVector.z)
                                {
                                    maxVector.z = vertices[i].z;
                                }
                            }
                        }
                    }
                    Vector3 modelCenter = (minVector + maxVector) / 2;

                    Vector3 modelSize = maxVector - minVector;

                    cachedBounds = new Bounds(modelCenter, modelSize);
                }
            }
        }

        //	cache bounding box vertices
        boundsVertices = new Vector3[8];
        Vector3 halfSize = cachedBounds.size / 2;
        boundsVertices[0] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[1] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[2] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[3] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[4] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[5] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[6] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[7] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);

        isValidBounds = true;
        if (cachedBounds.size == Vector3.zero)
        {
            isNullModel = true;
        }
    }

    public void OverrideBounds(Bounds b)
    {
        // Stores the given box and marks it valid, so Bounds returns it until notifyModified.
        // boundsVertices is not updated, so getBoundVertices and getBounds keep using the earlier
        // corners when those exist.
        cachedBounds = b;
        isValidBounds = true;
    }

    /// <summary>
    /// Gets the bound vertices (this includes invisible parts too)
    /// </summary>
    /// <returns></returns>
    public Vector3[] getBoundVertices()
    {
        // Recomputes when the bounds are invalid or no corners have been cached yet. The returned
        // array is the cached array itself, so every caller shares it.
        if (!isValidBounds || boundsVertices == null)
        {
            updateBounds();
        }
        return boundsVertices;
    }

    /// <summary>
    /// Gets the bounds (only for visible parts)
    /// </summary>
    /// <returns></returns>
    public Bounds GetBoundsOfVisibleOnly()
    {
        // Rebuilds a Bounds from the eight corners that GetBoundVerticesOfVisibleOnly returns.
        // Those are the corners of an axis-aligned box, so the result is that same box.
        Vector3[] verticesList = null;
        Vector3 minVector = Vector3.zero;
        Vector3 maxVector = Vector3.zero;
        verticesList = GetBoundVerticesOfVisibleOnly();

        minVector = verticesList[0];
        maxVector = verticesList[0];

        for (int i = 1; i < 8; i++)
        {
            if (verticesList[i].x < minVector.x)
            {
                minVector.x = verticesList[i].x;
            }
            if (verticesList[i].y < minVector.y)
            {
                minVector.y = verticesList[i].y;
            }
            if (verticesList[i].z < minVector.z)
            {
                minVector.z = verticesList[i].z;
            }
            if (verticesList[i].x > maxVector.x)
            {
                maxVector.x = verticesList[i].x;
            }
            if (verticesList[i].y > maxVector.y)
            {
                maxVector.y = verticesList[i].y;
            }
            if (verticesList[i].z > maxVector.z)
            {
                maxVector.z = verticesList[i].z;
            }
        }

        Vector3 modelCenter = (minVector + maxVector) / 2;

        Vector3 modelSize = maxVector - minVector;

        return new Bounds(modelCenter, modelSize);
    }

    /// <summary>
    /// Gets the bound vertices (only for visible parts)
    /// </summary>
    /// <returns></returns>
    public Vector3[] GetBoundVerticesOfVisibleOnly()
    {
        // Follows updateBounds but skips hidden parts and primitives, passes each part's transform
        // to its visible-only corners, and caches nothing. For an optimized leaf that is not a
        // generated mesh, no box is computed, so all eight corners are the origin.
        Bounds ownBound = new Bounds();
        if (IsRenderedAsSubModel)
        {
            Vector3 minVector = Vector3.zero;
            Vector3 maxVector = Vector3.zero;
            Vector3[] verticesList;

            bool firstCheckVertices = true;

            foreach (LDrawPart part in this.SubLDrawPartsList)
            {
                if (part.IsHided)
                {
                    continue;
                }
                verticesList = part.GetBoundsVerticesOfVisibleOnly(part.TransformMatrix);
                if (verticesList != null)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if (firstCheckVertices)
                        {
                            minVector = verticesList[0];
                            maxVector = verticesList[0];
                            firstCheckVertices = false;
                        }
                        else
                        {
                            if (verticesList[i].x < minVector.x)
                            {
                                minVector.x = verticesList[i].x;
                            }
                            if (verticesList[i].y < minVector.y)
                            {
                                minVector.y = verticesList[i].y;
                            }
                            if (verticesList[i].z < minVector.z)
                            {
                                minVector.z = verticesList[i].z;
                            }
                            if (verticesList[i].x > maxVector.x)
                            {
                                maxVector.x = verticesList[i].x;
                            }
                            if (verticesList[i].y > maxVector.y)
                            {
                                maxVector.y = verticesList[i].y;
                            }
                            if (verticesList[i].z > maxVector.z)
                            {
                                maxVector.z = verticesList[i].z;
                            }
                        }
                    }
                }
            }
            Vector3 modelCenter = (minVector + maxVector) / 2;

            Vector3 modelSize = maxVector - minVector;

            ownBound = new Bounds(modelCenter, modelSize);
        }
        else
        {
            if (IsModelForGeneratedMesh)
            {
                ownBound = meshForFace.bounds;
            }
            else  // primitive model or nonoptimized submodel.
            {
                if (!isOptimized)
                {
                    //	get whole model's bounds including child models.
                    Vector3 minVector = Vector3.zero;
                    Vector3 maxVector = Vector3.zero;
                    foreach (LDrawStep step in this.Steps)
                    {
                        foreach (LDrawPrimitive primitive in step.SubPrimitives)
                        {
                            if (primitive.IsHided)
                            {
                                continue;
                            }
                            var vertices = primitive.Vertices;
                            if (vertices == null || vertices.Length == 0)
                            {
                                continue;
                            }

                            if (minVector == Vector3.zero && maxVector == Vector3.zero)
                            {
                                minVector = vertices[0];
                                maxVector = vertices[0];
                            }

                            for (int i = 0; i < vertices.Length; i++)
                            {
                                if (vertices[i].x < minVector.x)
                                {
                                    minVector.x = vertices[i].x;
                                }
                                if (vertices[i].y < minVector.y)
                                {
                                    minVector.y = vertices[i].y;
                                }
                                if (vertices[i].z < minVector.z)
                                {
                                    minVector.z = vertices[i].z;
                                }
                                if (vertices[i].x > maxVector.x)
                                {
                                    maxVector.x = vertices[i].x;
                                }
                                if (vertices[i].y > maxVector.y)
                                {
                                    maxVector.y = vertices[i].y;
                                }
                                if (vertices[i].z > maxVector.z)
                                {
                                    maxVector.z = vertices[i].z;
                                }
                            }
                        }
                    }
                    Vector3 modelCenter = (minVector + maxVector) / 2;

                    Vector3 modelSize = maxVector - minVector;

                    ownBound = new Bounds(modelCenter, modelSize);
                }
            }
        }

        //	cache bounding box vertices
        Vector3[] bndsVertices = new Vector3[8];
        Vector3 halfSize = ownBound.size / 2;
        bndsVertices[0] = new Vector3(ownBound.center.x - halfSize.x, ownBound.center.y - halfSize.y, ownBound.center.z - halfSize.z);
        bndsVertices[1] = new Vector3(ownBound.center.x - halfSize.x, ownBound.center.y - halfSize.y, ownBound.center.z + halfSize.z);
        bndsVertices[2] = new Vector3(ownBound.center.x + halfSize.x, ownBound.center.y - halfSize.y, ownBound.center.z + halfSize.z);
        bndsVertices[3] = new Vector3(ownBound.center.x + halfSize.x, ownBound.center.y - halfSize.y, ownBound.center.z - halfSize.z);
        bndsVertices[4] = new Vector3(ownBound.center.x - halfSize.x, ownBound.center.y + halfSize.y, ownBound.center.z - halfSize.z);
        bndsVertices[5] = new Vector3(ownBound.center.x - halfSize.x, ownBound.center.y + halfSize.y, ownBound.center.z + halfSize.z);
        bndsVertices[6] = new Vector3(ownBound.center.x + halfSize.x, ownBound.center.y + halfSize.y, ownBound.center.z + halfSize.z);
        bndsVertices[7] = new Vector3(ownBound.center.x + halfSize.x, ownBound.center.y + halfSize.y, ownBound.center.z - halfSize.z);
        return bndsVertices;
    }

    /// <summary>
    /// Gets the bound vertices (this includes the invisible part too)
    /// </summary>
    /// <returns></returns>
    public Bounds getBounds(Matrix4x4 transformMatrix)
    {
        // Transforms the cached corners by transformMatrix and fits an axis-aligned box around
        // them, so rotation can make the box larger. Corners at plus or minus 1 on every axis,
        // rotated 45 degrees about y, span about plus or minus 1.414 in x and z.
        if (!isValidBounds || boundsVertices == null)
        {
            updateBounds();
        }
        Vector3[] verticesList = null;
        Vector3 minVector = Vector3.zero;
        Vector3 maxVector = Vector3.zero;
        verticesList = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            verticesList[i] = transformMatrix.MultiplyPoint3x4(boundsVertices[i]); //  should be calculated each time : different with getBoundVertices function : this is the reason why new Vector3[8] is called here
        }
        minVector = verticesList[0];
        maxVector = verticesList[0];

        for (int i = 1; i < 8; i++)
        {
            if (verticesList[i].x < minVector.x)
            {
                minVector.x = verticesList[i].x;
            }
            if (verticesList[i].y < minVector.y)
            {
                minVector.y = verticesList[i].y;
            }
            if (verticesList[i].z < minVector.z)
            {
                minVector.z = verticesList[i].z;
            }
            if (verticesList[i].x > maxVector.x)
            {
                maxVector.x = verticesList[i].x;
            }
            if (verticesList[i].y > maxVector.y)
            {
                maxVector.y = verticesList[i].y;
            }
            if (verticesList[i].z > maxVector.z)
            {
                maxVector.z = verticesList[i].z;
            }
        }

        Vector3 modelCenter = (minVector + maxVector) / 2;

        Vector3 modelSize = maxVector - minVector;

        return new Bounds(modelCenter, modelSize);

    }
    
    public string write(bool withBLId, Dictionary<string, string> nameConversionDic = null)
    {
        // Writes the whole FILE to NOFILE block into a new string, with oldVersion left true.
        var stringBuilder = new System.Text.StringBuilder();
        writeToBuilder(withBLId, stringBuilder, true, nameConversionDic);

        return stringBuilder.ToString();
    }

    public void writeToBuilder(bool withBLId,
                               System.Text.StringBuilder stringBuilder,
                               bool oldVersion = true,
                               Dictionary<string, string> nameConversionDic = null)
    {
        // Wraps the model body in "0 FILE name" and "0 NOFILE" lines with CRLF line endings. The
        // FILE name is modelName for a null model without a rename, and the embedding name from
        // PartIdInfoManager for a model that is neither a submodel nor a flexible brick. Otherwise
        // it is the renamed name from nameConversionDic, looked up by the lower-case file name, or
        // fileName when there is none.
        string renamedString = string.Empty;
        bool isRenamed = nameConversionDic?.TryGetValue(fileNameLower, out renamedString) ?? false;

        if (isNullModel && !isRenamed)
        {
            stringBuilder.AppendFormat("0 {0} {1}\r\n", "FILE", modelName);

        }
        else if (!isSubModel && !IsFlexibleBrick)
        {
            string newFileName = PartIdInfoManager.Instance.GetEmbeddingFileName(this);
            stringBuilder.AppendFormat("0 {0} {1}\r\n", "FILE", newFileName);
        }
        else
        {
            if (isRenamed && !string.IsNullOrEmpty(renamedString))
            {
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "FILE", renamedString);
            }
            else
            {
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "FILE", fileName);
            }
        }

        writeModelToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);

        stringBuilder.AppendFormat("0 {0}\r\n", "NOFILE");
    }

    public string writeModel(bool withBLId)
    {
        var stringBuilder = new System.Text.StringBuilder();
        writeModelToBuilder(withBLId, stringBuilder);

        return stringBuilder.ToString();
    }

    public void writeModelToBuilder(bool withBLId,
                                   System.Text.StringBuilder stringBuilder,
                                   bool oldVersion = true,
                                   Dictionary<string, string> nameConversionDic = null)
    {
        //	write header
        stringBuilder.AppendFormat("0 {0}\r\n", description);
        stringBuilder.AppendFormat("0 {0} {1}\r\n", "Name: ", modelName);
        stringBuilder.AppendFormat("0 {0} {1}\r\n", "Author: ", Author);
        if (IsModelForGeneratedMesh)
        {
            stringBuilder.AppendFormat("0 ModelForGeneratedMesh\r\n");
        }
        if (!string.IsNullOrEmpty(this.OriginalFilename))
        {
            // With withBLId, the source of a flexible or modified brick is written as the PartInfo
            // item number plus ".dat" instead of the stored original filename.
            if (withBLId)
            {
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "FlexibleBrick: ", this.PartInfo.BLItemNo + ".dat");
            }
            else
            {
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "FlexibleBrick: ", this.OriginalFilename);
            }
        }
        if (withBLId)
        {
            stringBuilder.AppendFormat("0 {0} {1}\r\n", "IsSubModel", this.isSubModel);
            if (PartInfo != null)
            {
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "BL_Item_No", PartInfo.BLItemNo);
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "BL_Item_Key", PartInfo.BLItemKey);
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "FlexibleType", PartInfo.FlexiblePartType);
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "BL_CategoryIndex", PartInfo.BLCategoryIndex);
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "RenderAngleOffset", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", PartInfo.RenderAngleOffset.x, PartInfo.RenderAngleOffset.y, PartInfo.RenderAngleOffset.z));
                stringBuilder.AppendFormat("0 {0} {1}\r\n", "IsAssembly", PartInfo.IsAssembly);
            }
        }
        // CustomBrick is written when a custom item number is set, or when the model is not an
        // item and its type is Parts or DefaultType.
        if (this.CustomBLItemNo != null || ((!IsBLItem) && (ModelType == LDrawPathLibrary.PathType.Parts || ModelType == LDrawPathLibrary.PathType.DefaultType)))
        {
            stringBuilder.AppendFormat("0 {0}\r\n", "CustomBrick");
        }

        // Written in every case, -1 included, using the invariant culture so that 0.5 is not
        // written as "0,5" in locales with a decimal comma; the reader parses it the same way.
        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "0 {0} {1}\r\n", FlexibleBrickControlPointUnitLengthHeader, this.ControlPointUnitLength);
        if (this.ControlPointPositionForFlexiblePart != null)
        {
            for (int i = 0; i < this.ControlPointPositionForFlexiblePart.Count; i++)
            {
                stringBuilder.AppendFormat("0 {0} {1}\r\n", FlexibleBrickControlPointHeader, Vector3Utility.getString(this.ControlPointPositionForFlexiblePart[i]));
            }
        }
        // Locked indices are joined with commas, so {0, 3} is written as "0,3". An empty set still
        // writes the key with no value, which clears the set when read back.
        stringBuilder.AppendFormat("0 {0} {1}\r\n", FlexibleBrickLockedControlPointHeader, string.Join(",", this.LockedControlPointIndexSet));
        if (m_totalBricks >= 0)
        {
            stringBuilder.AppendFormat("0 {0} {1}\r\n", "NumOfBricks: ", m_totalBricks);
        }

        // Triangle lines are regenerated from a modified generated mesh before the steps are
        // written, so the saved text matches the mesh.
        this.GenerateTriangleForGeneratedMesh();

        // With withBLId, an atlas writes the rest of the model itself and the step loop below is
        // skipped.
        if (withBLId && Atlas != null)
        {
            Atlas.writeAtlasModelToBuilder(this, stringBuilder);
            return;
        }

        foreach (LDrawStep step in steps)
        {
            if (steps.Count == 1)
            {
                step.writeWithStepCommand(false, withBLId, stringBuilder, oldVersion, nameConversionDic);
            }
            else
            {
                step.writeWithStepCommand(true, withBLId, stringBuilder, oldVersion, nameConversionDic);
            }
        }
    }

    public void GenerateTriangleForGeneratedMesh()
    {
        // Replaces all steps with a single step of color-16 triangle lines taken from meshForFace,
        // then clears IsMeshModified. Negating z mirrors each triangle, which reverses its
        // winding, and writing the third vertex before the second reverses it again. The step list
        // is changed directly, so addStep and removeStep bookkeeping such as ParentModel, LastStep
        // and step events does not run. Models drawn as submodels are left as they are.
        if (IsMeshModified && !IsRenderedAsSubModel)
        {
            steps.Clear();
            LDrawStep step = new LDrawStep();
            steps.Add(step);

            Vector3[] vertexArray = meshForFace.vertices;
            int[] indexArray = meshForFace.triangles;

            //	write triangle lines
            for (int index = 0; index < indexArray.Length; index += 3)
            {
                LDrawTriangle triangle = new LDrawTriangle();
                // Vertices (1, 2, 3), (4, 5, 6) and (7, 8, 9) are written as "3 16 1 2 -3 7 8 -9 4
                // 5 -6".
                triangle.initWithLine(string.Format("3 16 {0} {1} {2} {6} {7} {8} {3} {4} {5}",
                                                        vertexArray[indexArray[index]].x, vertexArray[indexArray[index]].y, -vertexArray[indexArray[index]].z,
                                                        vertexArray[indexArray[index + 1]].x, vertexArray[indexArray[index + 1]].y, -vertexArray[indexArray[index + 1]].z,
                                                        vertexArray[indexArray[index + 2]].x, vertexArray[indexArray[index + 2]].y, -vertexArray[indexArray[index + 2]].z));
                step.addSubPrimitive(triangle, true);
            }
            IsMeshModified = false;
        }
    }

    /// <summary>
    /// Recursively gets load progress for a level LOD for user-level submodel.
    /// Single level sub-models are treated as a one-time load regardless of how many bricks are in it.
    /// </summary>
    /// <param name="totalCount"></param>
    /// <param name="completedCount"></param>
    /// <returns></returns>
    public bool GetLoadProgress(out int totalCount, out int completedCount)
    {
        using (s_GetLoadProgressMarker.Auto())
        {
            totalCount = 0;
            completedCount = 0;

            // A model that is not fully loaded counts as one unit with nothing done.
            if (!this.IsFullyLoaded)
            {
                totalCount = 1;
                completedCount = 0;
                return false;
            }

            // Any model that is not a user-level submodel counts as one unit, which is done once
            // the model is optimized.
            if (!this.IsUserLevelSubModel)
            {
                totalCount = 1;
                if (this.IsOptimized)
                {
                    completedCount = 1;
                    return true;
                }
                completedCount = 0;
                return false;
            }

            // Nested user-level submodels contribute their TotalBricks: all of them count as done
            // when the library reports the submodel optimized, and otherwise their own recursive
            // completed count is used; any other child part counts as one. Two of three plain
            // parts optimized, plus an unoptimized nested submodel of 4 bricks with 1 done, gives
            // total 7, completed 3, and a return of false.
            int stepCount = steps.Count;
            for (int i = 0; i < stepCount; i++)
            {
                LDrawStep step = steps[i];
                for (int j = 0, j_max = step.SubPrimitives.Count; j < j_max; j++)
                {
                    LDrawPart part = step.SubPrimitives[j] as LDrawPart;
                    if (part != null)
                    {
                        LDrawModel m = part.Model;
                        if (m != null && m.IsUserLevelSubModel)
                        {
                            totalCount += part.Model.TotalBricks;
                            if (ModelLibrary.Instance.IsModelOptimized(part.PartName))
                            {
                                completedCount += part.Model.TotalBricks;
                            }
                            else
                            {
                                int t_totalCount, t_completedCount;
                                part.Model.GetLoadProgress(out t_totalCount, out t_completedCount);
                                completedCount += t_completedCount;
                            }
                        }
                        else
                        {
                            totalCount++;
                            if (ModelLibrary.Instance.IsModelOptimized(part.PartName))
                            {
                                completedCount++;
                            }
                        }
                    }
                }
            }
            // The total is cached as m_totalBricks, so TotalBricks reuses it until the next step
            // change or notifyModified.
            m_totalBricks = totalCount;
            return totalCount == completedCount;
        }
    }

    public bool HasVisibleParts()
    {
        // True at the first part that is not hidden and either is not a submodel or, checked
        // recursively, has visible parts itself. Lines, faces and comments never count.
        foreach (LDrawStep step in this.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart && !(primitive as LDrawPart).IsHided && (!(primitive as LDrawPart).Model.IsSubModel || (primitive as LDrawPart).Model.HasVisibleParts()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void buildRecursiveSubParts()
    {
        // Collects every part reachable through children drawn as submodels, depth first in step
        // order. The list keeps repeats and the set does not, so a submodel used twice puts its
        // parts in the list twice and in the set once. Each child's parts come from that child's
        // own cached properties, so the child's cache is built along the way.
        if (cachedRecursiveSubPartSet == null || cachedRecursiveSubPartList == null)
        {
            cachedRecursiveSubPartSet = new HashSet<LDrawPart>();
            cachedRecursiveSubPartList = new List<LDrawPart>();

            foreach (LDrawStep step in steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        LDrawPart subPart = primitive as LDrawPart;
                        cachedRecursiveSubPartSet.Add(subPart);
                        cachedRecursiveSubPartList.Add(subPart);
                        if (subPart.Model.IsRenderedAsSubModel)
                        {
                            foreach (LDrawPart part in subPart.Model.RecursiveSubLDrawPartsSet)
                            {
                                cachedRecursiveSubPartSet.Add(part);
                            }
                            cachedRecursiveSubPartList.AddRange(subPart.Model.RecursiveSubLDrawPartsList);
                        }
                    }
                }
            }
        }
    }

    private void buildRecursiveSubPartsInUserLevelSubModel()
    {
        if (cachedRecursiveSubPartInUserLevelSubModelSet == null || cachedRecursiveSubPartInUserLevelSubModelList == null)
        {
            cachedRecursiveSubPartInUserLevelSubModelSet = new HashSet<LDrawPart>();
            cachedRecursiveSubPartInUserLevelSubModelList = new List<LDrawPart>();

            foreach (LDrawStep step in steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        LDrawPart subPart = primitive as LDrawPart;
                        cachedRecursiveSubPartInUserLevelSubModelSet.Add(subPart);
                        cachedRecursiveSubPartInUserLevelSubModelList.Add(subPart);
                        // Same as above, but the recursion follows only user-level submodels, so
                        // assemblies and flexible bricks are leaves here. A part whose model the
                        // library has not loaded yet (a file still loading) is a leaf too.
                        if (subPart.Model?.IsUserLevelSubModel == true)
                        {
                            foreach (LDrawPart part in subPart.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                            {
                                cachedRecursiveSubPartInUserLevelSubModelSet.Add(part);
                            }
                            cachedRecursiveSubPartInUserLevelSubModelList.AddRange(subPart.Model.RecursiveSubLDrawPartsInUserLevelSubModelList);
                        }
                    }
                }
            }
        }
    }


    public bool ContainsSubPart(LDrawPart part)
    {
        // Only direct children are searched, and only for a model saved as a submodel; a null part
        // gives false.
        if (part == null || !isSubModel)
        {
            return false;
        }

        return SubLDrawPartsList.Contains(part);
    }

    private static bool lineIsMPDModelEnd(string originalLine)
    {
        // True for a line whose first two tokens are "0" and "NOFILE"; anything after them is
        // ignored.
        using (s_LineIsMPDModelEndMarker.Auto())
        {
            string[] tokens = originalLine.Replace("  ", " ").Trim().Split(new char[] { ' ' });
            if (tokens.Length <= 1)
            {
                return false;
            }

            if (tokens[0].Equals("0") && tokens[1].Equals("NOFILE"))
            {
                return true;
            }

            return false;
        }
    }

    private static bool lineIsMPDModelStart(string originalLine, out string mpdModelName)
    {
        // True for a "0 FILE" line. The name is every following token joined by single spaces, so
        // "0 FILE my model.ldr" gives "my model.ldr"; the name is null when the line ends after
        // FILE.
        using (s_LineIsMPDModelStartMarker.Auto())
        {
            mpdModelName = null;
            bool result = false;

            string[] tokens = originalLine.Replace("  ", " ").Trim().Split(new char[] { ' ' });
            if (tokens.Length <= 1)
            {
                return result;
            }

            if (tokens[0].Equals("0") && tokens[1].Equals("FILE"))
            {
                result = true;

                if (tokens.Length >= 3)
                {
                    mpdModelName = tokens[2];
                    for (int c = 3; c < tokens.Length; ++c)
                    {
                        mpdModelName += " " + tokens[c];
                    }
                }
            }
            return result;
        }
    }

    public void AdjustStudColor(LDrawPart subPart)
    {
        // Recolors a child only while this model is one of the listed stud files, judged by the
        // last "/" segment of ldrawModelName, and only when the child's last path segment starts
        // with "4-4cyli". A name without "/" is compared whole, because LastIndexOf returns -1 and
        // the span then starts at 0. The color becomes 24 when Ins_MenuHandler.Current is set, and
        // 16 otherwise.
        if (this.ldrawModelName != null)
        {
            int lastIndex = this.ldrawModelName.LastIndexOf("/", StringComparison.Ordinal);
            ReadOnlySpan<char> result = this.ldrawModelName.AsSpan(lastIndex + 1);
            if (result.SequenceEqual("stud.dat") || result.SequenceEqual("stud2.dat") || result.SequenceEqual("stud2a.dat"))
            {
                int NumIndex = subPart.PartName.LastIndexOf("/", StringComparison.Ordinal);
                if (subPart.PartName.AsSpan(NumIndex + 1).StartsWith("4-4cyli"))
                {
                    subPart.ColorCode = (Ins_MenuHandler.Current != null) ? 24 : 16;
                }
            }
        }
    }
}
