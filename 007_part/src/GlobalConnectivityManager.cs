/*
 * Keeps a spatial index of every part's connection points and uses it for two jobs: finding which
 * parts are joined, and finding where a dragged part should snap. Parts enter and leave through
 * addPart and removePart. Hide, transform, selection and drag events refresh them: positions are
 * rounded to Medium world grid cells, and any two points in a shared cell that belong to different
 * parts and pass isConnectableWithTransform are linked in the symmetric connectionMap. Flood fills
 * over that map return connected parts, and a rotation variant leaves out joints that can turn
 * about a pivot. For snapping, visible studs, holes and other connections are projected into
 * screen cells and cached until a dirty flag is set. Each drag query projects the dragged
 * connections near the pointer, pairs them with nearby cached cells, sorts the pairs and takes the
 * first pair that yields a transform, falling back to a temporary ground stud.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Studio.Common;
using Studio.Connectivity;
using GridExtensions = Studio.Connectivity.GridExtensions;
using BelleMex = BLStudio;

/// <summary>
/// Singleton: the only instance is created lazily by Instance, and creating it subscribes to the
/// global editor events, so nothing is tracked until something first reads Instance.
/// </summary>
public class GlobalConnectivityManager {
    /// <summary>
    /// Tolerance for near-zero tests: the distance under which IsRotatiblyConnectedConnection
    /// treats two positions as coincident, and the epsilon passed to the Vertex depth comparisons.
    /// </summary>
    private const float PRECISION_FLOAT_ZERO = 0.02f;
    /// <summary>
    /// Minimum absolute dot product for two direction vectors to count as parallel or opposite;
    /// 0.98 allows roughly 11 degrees of deviation either way.
    /// </summary>
    private const float PRECISION_FLOAT_ONE = 0.98f;
    /// <summary>
    /// Largest distance from connB to the axis line through connA at which
    /// IsRotatiblyConnectedConnection still reports a rotatable joint.
    /// </summary>
    private const float PRECISION_Brick_SnapIn = 2f;
    private static GlobalConnectivityManager _instance = null;
    /// <summary>
    /// Guards the lazy creation in Instance so the constructor, and with it every event
    /// subscription, runs only once.
    /// </summary>
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Every registered part, mapped to whether its cells, links and orientation info are current.
    /// updateConnectivityPosMapNConnections does nothing for a part already marked true, so every
    /// caller that needs a refresh sets the entry to false first.
    /// </summary>
    private Dictionary<LDrawPart, bool> m_allPartToValidMap = new Dictionary<LDrawPart, bool>();
    /// <summary>
    /// Stud and hole matrix items of all registered parts; the screen map projects studs and holes
    /// from this set.
    /// </summary>
    private HashSet<MatrixItem> m_allMatrixItemSet = new HashSet<MatrixItem>();
    /// <summary>
    /// Registered connectivities other than Stud and Hole, whose matrix items already stand for
    /// them; projected into the screen map next to the matrix items.
    /// </summary>
    private HashSet<IConnectivity> m_allConnectivitySet = new HashSet<IConnectivity>();
    #region FIELD OF CONNECTIONS VISUALIZER
    /// <summary>
    /// Symmetric adjacency of joined connections: updateConnection adds and removes both directions
    /// together, so B is in A's set exactly when A is in B's. A connection without partners has
    /// either no entry or an empty set.
    /// </summary>
    public Dictionary<IConnectivity, HashSet<IConnectivity>> connectionMap = new Dictionary<IConnectivity, HashSet<IConnectivity>>();
    /// <summary>
    /// World positions rounded to the Medium grid, mapped to the connections occupying each cell;
    /// two connections are only ever tested for a link when they share a cell. Sets emptied by
    /// removal stay in the dictionary.
    /// </summary>
    public Dictionary<Vector3, HashSet<IConnectivity>> posInMediumToConnectivitySet = new Dictionary<Vector3, HashSet<IConnectivity>>();
    /// <summary>
    /// Reverse index for connections with non-zero Length: every Medium cell sampled along the
    /// connection, so it can be taken out of each one before it is re-indexed or removed.
    /// </summary>
    private Dictionary<IConnectivity, HashSet<Vector3>> connectivityToPosSetInMediumMap = new Dictionary<IConnectivity, HashSet<Vector3>>();
    /// <summary>
    /// Reverse index for point connections (Length 0) and for matrix items: the single Medium cell
    /// each was placed in.
    /// </summary>
    private Dictionary<IConnectivity, Vector3> connectivityToPosInMedium = new Dictionary<IConnectivity, Vector3>();
    #endregion
    #region FIELD OF SNAP IN
    /// <summary>
    /// ScreenPos -> ConInfo list
    /// </summary>
    public Dictionary<Vector2, HashSet<ConnectivityInfo>> m_screenPosInMediumToConnectivityInfoListMap = new Dictionary<Vector2, HashSet<ConnectivityInfo>>();
    /// <summary>
    /// Dirty flag for the screen map. Almost every index change, hide change and viewport change
    /// sets it. Only the public UpdateScreenPosToConnectivityMap clears it, after a rebuild, so the
    /// projection runs at most once per burst of changes.
    /// </summary>
    private bool isNeedToUpdateScreenPosToConnectivityMap = true;
    /// <summary>
    /// For Snap In :
    /// ScreenPos -> ConInfo list
    /// screen pos of dragging conn -> set of ConInfo
    /// </summary>
    public Dictionary<Vector2, HashSet<ConnectivityInfo>> m_draggingPartScreenPosToConnectivityInfoSetMap = new Dictionary<Vector2, HashSet<ConnectivityInfo>>();
    /// <summary>
    /// Scratch list of dragged connections chosen for the current snap query; the Collect methods
    /// clear and refill it on every query.
    /// </summary>
    private List<IConnectivity> m_draggingConnList = new List<IConnectivity>();
    /// <summary>
    /// Test transform of each dragged part for the current query. getTransformMatrixForConnection
    /// receives the entry for a connection's parent part, so every part that contributes to
    /// m_draggingConnList must have one.
    /// </summary>
    private Dictionary<LDrawPart, Matrix4x4> m_draggingPartsTransformMap = new Dictionary<LDrawPart, Matrix4x4>();
    /// <summary>
    /// Search radius, in Medium screen cells, around each dragged connection, computed as round(2 /
    /// ZoomScale); a larger ZoomScale gives a smaller radius.
    /// </summary>
    public int testRegion;
    /// <summary>
    /// testRegion value for which offsets was last built.
    /// </summary>
    private int prevTestRegion;
    /// <summary>
    /// Cached screen offsets for the current testRegion: a square of (2 × testRegion + 1)² vectors
    /// spaced one Medium unit apart, rebuilt only when testRegion changes.
    /// </summary>
    private List<Vector2> offsets;

    #endregion
    public delegate void VoidDelegate();
    /// <summary>
    /// Raised after the index or the screen map changes; stays null when nobody listens, which is
    /// why every call site checks it first.
    /// </summary>
    public VoidDelegate onUpdated;

    #region FUNCTION OF SINGLETON PATTERN
    /// <summary>
    /// static property interface.
    /// </summary>
    public static GlobalConnectivityManager Instance {
        get {
            // The lock makes concurrent first reads create one instance; the read of _instance
            // after it needs no lock because the field is never reset.
            lock (syncRoot) {
                if (_instance == null) {
                    _instance = new GlobalConnectivityManager();
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// constructor.
    /// </summary>
    private GlobalConnectivityManager() {
        #region MANAGE GLOBAL CONNS
        // These BelleMex subscriptions are how the manager hears about hide and transform changes;
        // part additions and removals from the game world arrive separately through
        // initEventListenerForGameWorld.
        BelleMex.Instance.onPostChangeHide += OnPostChangeHide;
        BelleMex.Instance.onChangeHidePrimitive += OnChangeHidePrimitive;
        BelleMex.Instance.onChangeHidePrimitives += OnChangeHidePrimitives;
        BelleMex.Instance.onTransformPrimitive += OnTransformPrimitive;

        // Clearing the selection refreshes the selected parts, which the per-part handlers skip
        // while those parts are selected.
        SelectionManager.Instance.onPrepareClear += OnPrepareClear;

        SelectionManager.Instance.onRemoved += OnRemoved;
        // The dragging state arrives through EventDelegate rather than a C# event.
        EventDelegate.Add(SelectionManager.onChangeDraggingState, OnChangeDraggingState);
        // Opening a model rebuilds the whole index from GameWorld.Current, and so does switching
        // the edited submodel.
        BelleMex.Instance.onCompleteOpenModel += handleRebuildAll;
        #endregion
        // A viewport change only dirties the screen map; the world-grid index does not depend on
        // the camera.
        ViewportsManager.Instance.onViewportChanged += onViewportChanged;

        SubModelEditingManager.Instance.onPostEditingSubModelChanged += handleRebuildAll;
    }
    #endregion
    #region GLOBAL EVENT HANDLER
    /// <summary>
    /// Only the dirty flag is set here; the per-primitive handlers do the re-indexing.
    /// </summary>
    private void OnPostChangeHide() {
        isNeedToUpdateScreenPosToConnectivityMap = true;
    }
    private void OnChangeHidePrimitive(LDrawPrimitive primitive) {
        LDrawPart part = primitive as LDrawPart;
        if(part == null) {
            return;
        }
        // The part is marked stale before the selection test, so a selected part keeps the stale
        // mark and is re-indexed when the selection clears or dragging ends.
        m_allPartToValidMap[part] = false;
        if(part.IsSelected) {
            return;
        }
        isNeedToUpdateScreenPosToConnectivityMap = true;
        // A hidden part is re-indexed with IsHided as the remove flag, so its cells stay but its
        // links are dropped.
        updateConnectivityPosMapNConnections(part);
        if(onUpdated != null) {
            onUpdated();
        }
    }
    private void OnChangeHidePrimitives(ICollection<LDrawPart> parts) {
        foreach(LDrawPart part in parts) {
            // Each part is marked stale and re-indexed on its own, and onUpdated fires once per
            // part that is not selected.
            m_allPartToValidMap[part] = false;
            // A selected part is only marked invalid and skipped; the parts after it in the
            // collection are still processed.
            if(part.IsSelected) {
                continue;
            }
            isNeedToUpdateScreenPosToConnectivityMap = true;
            updateConnectivityPosMapNConnections(part);
            if(onUpdated != null) {
                onUpdated();
            }
        }
    }
    private void OnTransformPrimitive(LDrawPrimitive primitive) {
        LDrawPart part = primitive as LDrawPart;
        if(part == null) {
            return;
        }
        // Marking stale forces updateConnectivityPosMapNConnections to move the part's cells to
        // its new position and to rebuild its links.
        m_allPartToValidMap[part] = false;
        if(part.IsSelected) {
            return;
        }
        isNeedToUpdateScreenPosToConnectivityMap = true;
        updateConnectivityPosMapNConnections(part);
        if(onUpdated != null) {
            onUpdated();
        }
    }
    private void OnPrepareClear() {
        // Runs before the selection is cleared; these parts were still marked stale while
        // selected, so each one is re-indexed here.
        foreach(LDrawPart part in SelectionManager.Instance.SelectingList) {
            updateConnectivityPosMapNConnections(part);
        }
        isNeedToUpdateScreenPosToConnectivityMap = true;
        if(onUpdated != null) {
            onUpdated();
        }
    }
    private void OnRemoved(LDrawPart part) {
        // If the part is still marked valid, updateConnectivityPosMapNConnections only sets the
        // dirty flag and returns.
        updateConnectivityPosMapNConnections(part);
        isNeedToUpdateScreenPosToConnectivityMap = true;
        if(onUpdated != null) {
            onUpdated();
        }
    }
    private void OnChangeDraggingState() {
        // The screen map is dirtied on every change. Selected parts are re-indexed only once
        // dragging has ended, because during a drag the snap queries overwrite their orientation
        // info with test transforms.
        isNeedToUpdateScreenPosToConnectivityMap = true;
        if(!SelectionManager.Instance.IsOnDraggingBrick) {
            foreach(LDrawPart part in SelectionManager.Instance.SelectingList) {
                updateConnectivityPosMapNConnections(part);
            }
            isNeedToUpdateScreenPosToConnectivityMap = true;
        }
        if(onUpdated != null) {
            onUpdated();
        }
    }
    private void onViewportChanged() {
        // Screen positions depend on the camera, so the next query must re-project.
        isNeedToUpdateScreenPosToConnectivityMap = true;
    }
    #endregion
    #region FUNCTION OF GAME WORLD EVENT HANDLER
    /// <summary>
    /// Must be called once with the signal bus GameWorld fires its part signals on, since the
    /// constructor does not hook game world events; calling it twice would add each part twice.
    /// </summary>
    public void initEventListenerForGameWorld(Zenject.SignalBus signalBus) {
        // The lambdas are not kept anywhere, so these subscriptions cannot be removed later.
        signalBus.Subscribe<Script.StudioZenject.Signals.Model.PartAddedSignal>(signal => addPart(signal.Part));
        signalBus.Subscribe<Script.StudioZenject.Signals.Model.PartRemovedSignal>(signal => removePart(signal.Step, signal.Part));
    }
    #endregion
    private void handleRebuildAll() {
        // Submodel handlers are removed before clear() drops the keys. addPart subscribes them
        // again, so skipping this would leave two handlers on each submodel part.
        foreach(LDrawPart part in m_allPartToValidMap.Keys) {
            if(part.Model != null && part.Model.IsSavedAsSubModel) {
                part.onModelModified -= HandlePartModelModified;
                part.onPrepareModelModified -= HandlePreparePartModelModified;
            }
        }
        clear();
        // Every part GameWorld.Current knows is re-added. Each addPart raises onUpdated, and one
        // more call follows the loop.
        ICollection<LDrawPart> addingKeys = GameWorld.Current.LDrawPartToDrawableElementDic.Keys;
        foreach(LDrawPart part in addingKeys) {
            addPart(part);
        }
        if(onUpdated != null) {
            onUpdated();
        }
    }
    /// <summary>
    /// Runs before a submodel part's model changes. Its old matrix items and connectivities are
    /// taken out of the sets and unlinked while they still describe the old model, so
    /// HandlePartModelModified can register the new ones.
    /// </summary>
    private void HandlePreparePartModelModified(LDrawPart part) {
        if(part == null) {
            return;
        }
        #region REMOVE MATRIX ITEMS
        foreach(MatrixItem item in part.StudMatrixItemList) {
            m_allMatrixItemSet.Remove(item);
            // The remove flag unlinks the item from every partner on both sides and deletes its
            // connectionMap entry.
            updateConnection(item, true);
        }
        foreach(MatrixItem item in part.HoleMatrixItemList) {
            m_allMatrixItemSet.Remove(item);
            updateConnection(item, true);
        }
        #endregion
        #region REMOVE CONNS
        foreach(Connectivity conn in part.ConnectivityList) {
            m_allConnectivitySet.Remove(conn);
        }
        #endregion
        // Also drops the part from the valid map; HandlePartModelModified adds it back as stale.
        removeConnectivityPosMapNConnections(part);
    }
    /// <summary>
    /// Re-registers a part after its model changed, like addPart but without subscribing again or
    /// raising onUpdated. With no model it returns early, leaving the part out of the index.
    /// </summary>
    private void HandlePartModelModified(LDrawPart part) {
        if(part == null || part.Model == null) {
            return;
        }
        m_allPartToValidMap[part] = false;
        #region REGISTER MATRIX ITEMS
        foreach(MatrixItem item in part.StudMatrixItemList) {
            m_allMatrixItemSet.Add(item);
        }
        foreach(MatrixItem item in part.HoleMatrixItemList) {
            m_allMatrixItemSet.Add(item);
        }
        #endregion
        #region REGISTER CONNS
        foreach(Connectivity conn in part.ConnectivityList) {
            // Stud and Hole connectivities are skipped because their matrix items stand for them.
            if(conn is Stud || conn is Hole) {
                continue;
            }
            m_allConnectivitySet.Add(conn);
        }
        #endregion
        updateConnectivityPosMapNConnections(part);
    }
    /// <summary>
    /// Registers a part and indexes it at once. The sets ignore items already present, but a second
    /// call for the same submodel part subscribes its handlers again.
    /// </summary>
    public void addPart(LDrawPart part) {
        // Marked stale so updateConnectivityPosMapNConnections below does its work even if the
        // part was seen before.
        m_allPartToValidMap[part] = false;
        if(part.Model != null && part.Model.IsSavedAsSubModel) {
            part.onModelModified += HandlePartModelModified;
            part.onPrepareModelModified += HandlePreparePartModelModified;
        }
        #region REGISTER MATRIX ITEMS
        foreach(MatrixItem item in part.StudMatrixItemList) {
            m_allMatrixItemSet.Add(item);
        }
        foreach(MatrixItem item in part.HoleMatrixItemList) {
            m_allMatrixItemSet.Add(item);
        }
        #endregion
        #region REGISTER CONNS
        foreach(Connectivity conn in part.ConnectivityList) {
            if(conn is Stud || conn is Hole) {
                continue;
            }
            m_allConnectivitySet.Add(conn);
        }
        #endregion
        updateConnectivityPosMapNConnections(part);
        if(onUpdated != null) {
            onUpdated();
        }
    }
    /// <summary>
    /// A part removed before its connectivity was read has nothing to take out of the index.
    /// </summary>
    public void removePart(LDrawStep step, LDrawPart part) {
        // Mirrors the subscription made in addPart for submodel parts.
        if(part.Model != null && part.Model.IsSavedAsSubModel) {
            part.onModelModified -= HandlePartModelModified;
            part.onPrepareModelModified -= HandlePreparePartModelModified;
        }
        m_allPartToValidMap.Remove(part);
        #region REGISTER MATRIX ITEMS
        // Both matrix item lists are iterated without a null check, so they must be non-null; only
        // ConnectivityList may be null here.
        foreach(MatrixItem item in part.StudMatrixItemList) {
            m_allMatrixItemSet.Remove(item);
        }
        foreach(MatrixItem item in part.HoleMatrixItemList) {
            m_allMatrixItemSet.Remove(item);
        }
        #endregion
        #region REGISTER CONNS
        // A null ConnectivityList is read as an empty list.
        foreach(Connectivity conn in part.ConnectivityList ?? new List<IConnectivity>()) {
            m_allConnectivitySet.Remove(conn);
        }
        #endregion
        isNeedToUpdateScreenPosToConnectivityMap = true;
        // Takes the part's connections out of the world cells and unlinks them from every partner.
        removeConnectivityPosMapNConnections(part);
        if(onUpdated != null) {
            onUpdated();
        }
    }
    #region FUNCTION OF CONNECTIONS VISUALIZER
    /// <summary>
    /// Empties every index and marks the screen map dirty; parts have to be re-added through
    /// addPart afterwards. Submodel handlers on parts are not touched here, so a caller that
    /// re-adds parts unsubscribes first, as handleRebuildAll does.
    /// </summary>
    public void clear() {
        isNeedToUpdateScreenPosToConnectivityMap = true;
        connectionMap.Clear();
        posInMediumToConnectivitySet.Clear();
        m_allPartToValidMap.Clear();
        m_allMatrixItemSet.Clear();
        m_allConnectivitySet.Clear();
        m_screenPosInMediumToConnectivityInfoListMap.Clear();
        m_draggingPartScreenPosToConnectivityInfoSetMap.Clear();
        connectivityToPosSetInMediumMap.Clear();
        connectivityToPosInMedium.Clear();
    }
    /// <summary>
    /// Reverse of updateConnectivityPosMapNConnections. Each connection is taken out of its cells
    /// using the reverse maps, then unlinked from all partners. Removing the part from the valid
    /// map means a later updateConnectivityPosMapNConnections indexes it again from scratch.
    /// </summary>
    private void removeConnectivityPosMapNConnections(LDrawPart part) {
        isNeedToUpdateScreenPosToConnectivityMap = true;
        m_allPartToValidMap.Remove(part);
        #region UPDATE POS MAP MNGR
        Vector3 posInMedium;
        HashSet<Vector3> posSetInMedium;
        HashSet<IConnectivity> connSet;
        if(part.ConnectivityList != null) {
            foreach(Connectivity conn in part.ConnectivityList) {
                // Stud and Hole connectivities were never indexed; their matrix items are handled
                // below.
                if(conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole) {
                    continue;
                }
                if(conn.Length == 0) {
                    // Point connection: the indexer on the next line relies on the recorded cell
                    // still being in posInMediumToConnectivitySet, which holds because cells are
                    // never deleted, only emptied.
                    if(connectivityToPosInMedium.TryGetValue(conn, out posInMedium)) {
                        posInMediumToConnectivitySet[posInMedium].Remove(conn);
                    }
                    connectivityToPosInMedium.Remove(conn);
                }
                else {
                    // Connection with length: it is taken out of every cell recorded for it.
                    if(connectivityToPosSetInMediumMap.TryGetValue(conn, out posSetInMedium)) {
                        foreach(Vector3 posSets in posSetInMedium) {
                            if(posInMediumToConnectivitySet.TryGetValue(posSets, out connSet)) {
                                connSet.Remove(conn);
                            }
                        }
                    }
                    connectivityToPosSetInMediumMap.Remove(conn);
                }
            }
        }
        if(part.StudMatrixItemList != null) {
            foreach(MatrixItem item in part.StudMatrixItemList) {
                if(connectivityToPosInMedium.TryGetValue(item, out posInMedium)) {
                    if(posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                        connSet.Remove(item);
                    }
                }
                // The reverse entry is removed even when the item was never indexed; Remove on a
                // missing key does nothing.
                connectivityToPosInMedium.Remove(item);
            }
        }
        if(part.HoleMatrixItemList != null) {
            foreach(MatrixItem item in part.HoleMatrixItemList) {
                if(connectivityToPosInMedium.TryGetValue(item, out posInMedium)) {
                    if(posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                        connSet.Remove(item);
                    }
                }
                connectivityToPosInMedium.Remove(item);
            }
        }
        #region UPDATE CONNECT MANAGER
        if(part.ConnectivityList != null) {
            foreach(Connectivity conn in part.ConnectivityList) {
                if(conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole) {
                    continue;
                }
                // Removes both directions of every link and deletes the connection's entry.
                updateConnection(conn, true);
            }
        }
        if(part.StudMatrixItemList != null) {
            foreach(MatrixItem item in part.StudMatrixItemList) {
                updateConnection(item, true);
            }
        }
        if(part.HoleMatrixItemList != null) {
            foreach(MatrixItem item in part.HoleMatrixItemList) {
                updateConnection(item, true);
            }
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// Re-indexes a stale part. Each connection's orientation is refreshed, it is moved from its
    /// old cell or cells into the Medium cells of its current position, and then its links are
    /// rebuilt from the shared cells. A part already marked valid is left alone.
    /// </summary>
    private void updateConnectivityPosMapNConnections(LDrawPart part) {
        // Set even when the part is skipped below, so callers can rely on the screen map being
        // dirtied.
        isNeedToUpdateScreenPosToConnectivityMap = true;
        bool valid;
        if(m_allPartToValidMap.TryGetValue(part, out valid) && valid) {
            return;
        }
        // Marked valid before the work, so a second call for the same part returns at once until
        // something marks it stale again.
        m_allPartToValidMap[part] = true;
        #region UPDATE POS MAP MNGR
        Vector3 posInMedium;
        HashSet<Vector3> posSetInMedium;
        HashSet<IConnectivity> connSet;
        if(part.ConnectivityList != null) {
            foreach(Connectivity conn in part.ConnectivityList) {
                // Orientation is refreshed for every connectivity, Stud and Hole included, before
                // any of them is skipped, so their Position and DirectionVector are read fresh.
                conn.updateConnectivityOrientationInfo();
                if(conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole) {
                    continue;
                }
                // Point connection: removed from its old cell, then placed in the Medium cell of
                // its rounded position, creating that cell if needed.
                if(conn.Length == 0) {
                    if(connectivityToPosInMedium.TryGetValue(conn, out posInMedium)) {
                        if(posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                            connSet.Remove(conn);
                        }
                    }
                    posInMedium = GridExtensions.RoundToGridUnit(GridType.Medium, conn.Position);
                    connectivityToPosInMedium[conn] = posInMedium;
                    if(!posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                        connSet = new HashSet<IConnectivity>();
                        posInMediumToConnectivitySet.Add(posInMedium, connSet);
                    }
                    connSet.Add(conn);
                }
                else {
                    // Connection with length: removed from all old cells, and the old reverse set
                    // is cleared; the TryGetValue below finds that same set object and refills it.
                    if(connectivityToPosSetInMediumMap.TryGetValue(conn, out posSetInMedium)) {
                        foreach(Vector3 posSets in posSetInMedium) {
                            if(posInMediumToConnectivitySet.TryGetValue(posSets, out connSet)) {
                                connSet.Remove(conn);
                            }
                        }
                        posSetInMedium.Clear();
                    }
                    // Sampled at Fine steps so no Medium cell along the connection is skipped;
                    // several samples can round to the same Medium cell, and the hash sets keep
                    // one copy.
                    posSetInMedium = getPosListForAxleNSlider(conn, true);
                    foreach(Vector3 posSets in posSetInMedium) {
                        posInMedium = GridExtensions.RoundToGridUnit(GridType.Medium, posSets);
                        if(!posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                            connSet = new HashSet<IConnectivity>();
                            posInMediumToConnectivitySet.Add(posInMedium, connSet);
                        }
                        connSet.Add(conn);
                        HashSet<Vector3> idxSet;
                        if(!connectivityToPosSetInMediumMap.TryGetValue(conn, out idxSet)) {
                            idxSet = new HashSet<Vector3>();
                            connectivityToPosSetInMediumMap.Add(conn, idxSet);
                        }
                        idxSet.Add(posInMedium);
                    }
                }
            }
        }
        // Matrix items are always treated as points: one cell each, handled like Length 0
        // connections.
        if(part.StudMatrixItemList != null) {
            foreach(MatrixItem item in part.StudMatrixItemList) {
                item.updateConnectivityOrientationInfo();
                if(connectivityToPosInMedium.TryGetValue(item, out posInMedium)) {
                    if(posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                        connSet.Remove(item);
                    }
                }
                posInMedium = GridExtensions.RoundToGridUnit(GridType.Medium, item.Position);
                connectivityToPosInMedium[item] = posInMedium;
                if(!posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                    connSet = new HashSet<IConnectivity>();
                    posInMediumToConnectivitySet.Add(posInMedium, connSet);
                }
                connSet.Add(item);
            }
        }
        if(part.HoleMatrixItemList != null) {
            foreach(MatrixItem item in part.HoleMatrixItemList) {
                item.updateConnectivityOrientationInfo();
                if(connectivityToPosInMedium.TryGetValue(item, out posInMedium)) {
                    if(posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                        connSet.Remove(item);
                    }
                }
                posInMedium = GridExtensions.RoundToGridUnit(GridType.Medium, item.Position);
                connectivityToPosInMedium[item] = posInMedium;
                if(!posInMediumToConnectivitySet.TryGetValue(posInMedium, out connSet)) {
                    connSet = new HashSet<IConnectivity>();
                    posInMediumToConnectivitySet.Add(posInMedium, connSet);
                }
                connSet.Add(item);
            }
        }
        #region UPDATE CONNECT MANAGER
        // Links are rebuilt only after every cell of the part is current. A hidden part passes
        // IsHided as the remove flag, so it keeps its cells but no links, which keeps it out of
        // the connected-part searches.
        if(part.ConnectivityList != null) {
            foreach(Connectivity conn in part.ConnectivityList) {
                if(conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole) {
                    continue;
                }
                updateConnection(conn, part.IsHided);
            }
        }
        if(part.StudMatrixItemList != null) {
            foreach(MatrixItem item in part.StudMatrixItemList) {
                updateConnection(item, part.IsHided);
            }
        }
        if(part.HoleMatrixItemList != null) {
            foreach(MatrixItem item in part.HoleMatrixItemList) {
                updateConnection(item, part.IsHided);
            }
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// Relinks one connection. It first unlinks the connection from every partner on both sides.
    /// With isRemove it deletes the entry and stops. Otherwise it tests every connection of another
    /// part that shares one of its cells. Example: A's cell holds B from another part and C from
    /// A's own part; C is skipped, and if A.isConnectableWithTransform(B) holds, connectionMap[A]
    /// gets B and connectionMap[B] gets A.
    /// </summary>
    private void updateConnection(IConnectivity conn, bool isRemove = false) {
        HashSet<IConnectivity> secondConnSet = null, testedConnSet = null;
        if(connectionMap.TryGetValue(conn, out secondConnSet)) {
            foreach(IConnectivity item in secondConnSet) {
                if(connectionMap.TryGetValue(item, out testedConnSet)) {
                    testedConnSet.Remove(conn);
                }
            }
            // The cleared set stays in connectionMap and is reused for the new links found below.
            secondConnSet.Clear();
        }
        if(isRemove) {
            connectionMap.Remove(conn);
            return;
        }
        if(conn.Length == 0) {
            Vector3 posInMedium;
            // A connection that has no cell yet gets no links.
            if(!connectivityToPosInMedium.TryGetValue(conn, out posInMedium)) {
                return;
            }
            // The indexer assumes the cell exists, which holds whenever the reverse map has an
            // entry for this connection.
            foreach(IConnectivity testConn in posInMediumToConnectivitySet[posInMedium]) {
                if(testConn.ParentPart == conn.ParentPart) {
                    continue;
                }
                if(conn.isConnectableWithTransform(testConn)) {
                    // The entry is created on the first match only, so a connection with no
                    // partners and no earlier entry stays absent and
                    // getDirectlyConnectedConnectivities returns null for it.
                    if(secondConnSet == null) {
                        secondConnSet = new HashSet<IConnectivity>();
                        connectionMap.Add(conn, secondConnSet);
                    }
                    secondConnSet.Add(testConn);
                    if(!connectionMap.TryGetValue(testConn, out testedConnSet)) {
                        testedConnSet = new HashSet<IConnectivity>();
                        connectionMap.Add(testConn, testedConnSet);
                    }
                    testedConnSet.Add(conn);
                }
            }
        }
        else {
            HashSet<Vector3> posSetInMedium;
            // Connection with length: partners from all of its cells are combined; a partner met
            // in two cells is stored once.
            if(!connectivityToPosSetInMediumMap.TryGetValue(conn, out posSetInMedium)) {
                return;
            }
            foreach(Vector3 posSets in posSetInMedium) {
                foreach(IConnectivity testConn in posInMediumToConnectivitySet[posSets]) {
                    if(testConn.ParentPart == conn.ParentPart) {
                        continue;
                    }
                    if(conn.isConnectableWithTransform(testConn)) {
                        if(secondConnSet == null) {
                            secondConnSet = new HashSet<IConnectivity>();
                            connectionMap.Add(conn, secondConnSet);
                        }
                        secondConnSet.Add(testConn);
                        if(!connectionMap.TryGetValue(testConn, out testedConnSet)) {
                            testedConnSet = new HashSet<IConnectivity>();
                            connectionMap.Add(testConn, testedConnSet);
                        }
                        testedConnSet.Add(conn);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Samples points from Position backwards along DirectionVector, one grid unit apart, while
    /// they lie closer than Length, then adds the far end exactly. Example with unit u and Length
    /// 2.5u: samples at 0, u and 2u, then the end at 2.5u. The points are not rounded; callers
    /// round them to cells. The formula assumes DirectionVector is unit length.
    /// </summary>
    private HashSet<Vector3> getPosListForAxleNSlider(IConnectivity conn, bool isUsingFine = false) {
        GridType gridType = GridType.Medium;
        if(isUsingFine) {
            gridType = GridType.Fine;
        }
        HashSet<Vector3> posSetInMedium = new HashSet<Vector3>();
        Vector3 startPos = conn.Position;
        while((startPos - conn.Position).magnitude < conn.Length) {
            posSetInMedium.Add(startPos);
            startPos -= gridType.UnitValue().magnitude * conn.DirectionVector;
        }
        posSetInMedium.Add(conn.Position - conn.DirectionVector * conn.Length);
        return posSetInMedium;
    }
    /// <summary>
    /// Returns the manager's own link set, not a copy, or null when the connection has no entry.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(IConnectivity targetConn) {
        HashSet<IConnectivity> connSet;
        connectionMap.TryGetValue(targetConn, out connSet);
        return connSet;
    }
    /// <summary>
    /// Collapses the partners to their distinct parent parts, so three links into one part give one
    /// entry; null when the connection has no entry.
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedParts(IConnectivity targetConn) {
        ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivities(targetConn);
        if(connSet == null) {
            return null;
        }
        HashSet<LDrawPart> partSet = new HashSet<LDrawPart>();
        foreach(IConnectivity conn in connSet) {
            partSet.Add(conn.ParentPart);
        }
        return partSet;
    }
    /// <summary>
    /// Like getDirectlyConnectedConnectivities, but leaves out Axle partners when both the target
    /// and the partner are cross type; returns a new set, or null when the target has no entry.
    /// Whenever a partner is an Axle, targetConn is cast to Axle, so it must be one.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesWithRotatible(IConnectivity targetConn) {
        HashSet<IConnectivity> connSet;
        HashSet<IConnectivity> validSet = new HashSet<IConnectivity>();
        if(!connectionMap.TryGetValue(targetConn, out connSet)) {
            return null;
        }
        foreach(IConnectivity conn in connSet) {
            if(conn.ConnType == PhysicalT.Axle && ((Axle)targetConn).IsCrossType && ((Axle)conn).IsCrossType) {
                continue;
            }
            validSet.Add(conn);
        }
        return validSet;
    }
    /// <summary>
    /// Same filter as above, and additionally keeps only partners whose parent part is selected.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesOfSelectingBricks(IConnectivity targetConn) {
        HashSet<IConnectivity> connSet;
        HashSet<IConnectivity> validSet = new HashSet<IConnectivity>();
        if(!connectionMap.TryGetValue(targetConn, out connSet)) {
            return null;
        }
        foreach(IConnectivity conn in connSet) {
            if(conn.ConnType == PhysicalT.Axle && ((Axle)targetConn).IsCrossType && ((Axle)conn).IsCrossType) {
                continue;
            }
            if(!conn.ParentPart.IsSelected) {
                continue;
            }
            validSet.Add(conn);
        }
        return validSet;
    }
    /// <summary>
    /// Partners of targetConn that stay rigidly attached when turning about originalConn. A partner
    /// is dropped if it is targetConn itself. It is also dropped if IsRotatiblyConnectedConnection
    /// holds between it and originalConn, for a non-cross Axle pair or for Stud, Hole, Ball and
    /// Hinge partners; any other type is always kept.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesForRotation(IConnectivity originalConn, IConnectivity targetConn) {
        HashSet<IConnectivity> connSet;
        HashSet<IConnectivity> validSet = new HashSet<IConnectivity>();
        if(!connectionMap.TryGetValue(targetConn, out connSet)) {
            return null;
        }
        foreach(IConnectivity conn in connSet) {
            if(conn == targetConn) {
                continue;
            }
            if(conn.ConnType == PhysicalT.Axle) {
                if(((Axle)targetConn).IsCrossType && ((Axle)conn).IsCrossType) {
                    // The empty statement keeps a pair of cross-type axles in the result without
                    // the rotation test.
                    ;
                }
                else if(IsRotatiblyConnectedConnection(originalConn, conn)) {
                    continue;
                }
            }
            else if(conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Ball || conn.ConnType == PhysicalT.Hinge) {
                // Stud, hole, ball and hinge partners are tested against the pivot directly.
                if(IsRotatiblyConnectedConnection(originalConn, conn)) {
                    continue;
                }
            }
            validSet.Add(conn);
        }
        return validSet;
    }
    /// <summary>
    /// True when the two connections are parallel or opposite and either coincide, or (unless both
    /// are balls) lie on a shared axis within PRECISION_Brick_SnapIn. Example with both directions
    /// (0,1,0), A at (0,10,0) and B at (1,0,0): the move vector is (-1,10,0), its squared length is
    /// 101 and its projection on the axis is 10, so the distance is sqrt(101 - 100) = 1, which is
    /// below 2, and the result is true.
    /// </summary>
    public static bool IsRotatiblyConnectedConnection(IConnectivity connA, IConnectivity connB) {
        if(Mathf.Abs(Vector3.Dot(connA.DirectionVector, connB.DirectionVector)) > PRECISION_FLOAT_ONE) {
            Vector3 moveVec = connA.Position - connB.Position;
            if(moveVec.magnitude < PRECISION_FLOAT_ZERO) {
                return true;
            }
            // Two balls count only when they coincide, which was tested above.
            if(connA.ConnType == PhysicalT.Ball && connB.ConnType == PhysicalT.Ball) {
                return false;
            }
            // Perpendicular distance from B to A's axis: sqrt(|m|² - (m·dA)²). Abs keeps rounding
            // from producing a tiny negative under the root, and the formula assumes dA has unit
            // length.
            if(Mathf.Sqrt(Mathf.Abs(moveVec.sqrMagnitude - Mathf.Pow(Vector3.Dot(moveVec, connA.DirectionVector), 2))) < PRECISION_Brick_SnapIn) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// getConnectedParts: 处于连通状态的积木列表
    /// </summary>
    public ICollection<LDrawPart> getConnectedParts(LDrawPart targetPart, HashSet<LDrawPart> connectedPartSet = null) {
        // targetPart.ConnectivityList and both matrix lists are iterated without null checks, so
        // they must be non-null.
        if(connectedPartSet == null) {
            connectedPartSet = new HashSet<LDrawPart>();
        }
        // The part is added before recursing, so cycles in connectionMap stop at parts already in
        // the set. The recursion is depth first, and its depth grows with the length of a chain of
        // joined parts.
        connectedPartSet.Add(targetPart);
        foreach(Connectivity conn in targetPart.ConnectivityList) {
            if(conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Stud) {
                continue;
            }
            getConnectedParts(conn, connectedPartSet);
        }
        foreach(IConnectivity conn in targetPart.StudMatrixItemList) {
            getConnectedParts(conn, connectedPartSet);
        }
        foreach(IConnectivity conn in targetPart.HoleMatrixItemList) {
            getConnectedParts(conn, connectedPartSet);
        }
        return connectedPartSet;
    }
    /// <summary>
    /// getConnectedPartsForRotation： 与特定积木建立连接的Part
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsForRotation(IConnectivity targetConn, LDrawPart targetPart = null, HashSet<LDrawPart> connectedPartSet = null) {
        if(connectedPartSet == null) {
            connectedPartSet = new HashSet<LDrawPart>();
        }
        if(targetPart == null) {
            targetPart = targetConn.ParentPart;
        }
        // A part with a null or empty PartName is neither added nor expanded.
        if(string.IsNullOrEmpty(targetPart.PartName)) {
            return connectedPartSet;
        }
        connectedPartSet.Add(targetPart);
        foreach(Connectivity conn in targetPart.ConnectivityList) {
            if(conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Stud) {
                continue;
            }
            // When the pivot is a point connection (Length 0), connections sharing its
            // OriginalConn are not followed, so the search does not cross the pivot itself.
            if(conn.OriginalConn == targetConn.OriginalConn && targetConn.Length == 0) {
                continue;
            }
            // targetConn is always passed on as the pivot, so every rotation test in the whole
            // search is made against the original connection.
            getConnectedPartsForRotation(targetConn, conn, connectedPartSet);
        }
        foreach(IConnectivity conn in targetPart.StudMatrixItemList) {
            if(conn.OriginalConn == targetConn.OriginalConn && targetConn.Length == 0) {
                continue;
            }
            getConnectedPartsForRotation(targetConn, conn, connectedPartSet);
        }
        foreach(IConnectivity conn in targetPart.HoleMatrixItemList) {
            if(conn.OriginalConn == targetConn.OriginalConn && targetConn.Length == 0) {
                continue;
            }
            getConnectedPartsForRotation(targetConn, conn, connectedPartSet);
        }
        return connectedPartSet;
    }
    /// <summary>
    /// connectedPartSet is dereferenced without a null check, so it must be supplied even though it
    /// has a default. Partner parts already in the set are skipped before recursing.
    /// </summary>
    public void getConnectedPartsForRotation(IConnectivity targetConn, IConnectivity testConn, HashSet<LDrawPart> connectedPartSet = null) {
        ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivitiesForRotation(targetConn, testConn);
        if(connSet != null) {
            foreach(IConnectivity conn in connSet) {
                if(connectedPartSet.Contains(conn.ParentPart)) {
                    continue;
                }
                getConnectedPartsForRotation(targetConn, conn.ParentPart, connectedPartSet);
            }
        }
    }
    public void getConnectedParts(IConnectivity targetConn, HashSet<LDrawPart> connectedPartSet) {
        // Follows every directly linked part not yet in the set; the set must be non-null.
        ICollection<LDrawPart> partSet = getDirectlyConnectedParts(targetConn);
        if(partSet != null) {
            foreach(LDrawPart part in partSet) {
                if(connectedPartSet.Contains(part)) {
                    continue;
                }
                getConnectedParts(part, connectedPartSet);
            }
        }
    }
    #endregion
    #region NEW CONNECT MANAGER functions
    /// <summary>
    /// Snaps fromPart onto toPart near two picked world points. It collects the holes and studs of
    /// fromPart within the CoarseX2 XZ unit of fromPosInWorld, and those of toPart within the
    /// Coarse unit of toPosInWorld. Then it takes the rotation-connectable pair with the smallest
    /// weighted distance. newTransform is only meaningful when the method returns true.
    /// </summary>
    public bool getTransformToSnapIn(out Matrix4x4 newTransform, LDrawPart fromPart, Vector3 fromPosInWorld, LDrawPart toPart, Vector3 toPosInWorld) {
        Debug.Log("getTransformToSnapIn: " + fromPart.PartName + "->" + toPart.PartName);
        Vector3 fromPartPos = GridExtensions.RoundToGridUnit(GridType.Medium, fromPosInWorld);

        #region FindConnectableports
        HashSet<IConnectivity> fromConnSet = new HashSet<IConnectivity>();
        foreach(IConnectivity conn in fromPart.HoleMatrixItemList) {
            conn.updateConnectivityOrientationInfo();
            if((conn.Position - fromPosInWorld).magnitude < GridExtensions.UnitValueXZ(GridType.CoarseX2)) {
                fromConnSet.Add(conn);
            }
        }
        foreach(IConnectivity conn in fromPart.StudMatrixItemList) {
            if((conn.Position - fromPosInWorld).magnitude < GridExtensions.UnitValueXZ(GridType.CoarseX2)) {
                fromConnSet.Add(conn);
            }
            conn.updateConnectivityOrientationInfo();
        }
        // No candidate on either side means no snap: identity with false.
        if(fromConnSet.Count == 0) {
            Debug.Log("fromConnSet: " + fromConnSet.Count);
            newTransform = Matrix4x4.identity;
            return false;
        }
        HashSet<IConnectivity> toConnSet = new HashSet<IConnectivity>();
        foreach(IConnectivity conn in toPart.HoleMatrixItemList) {
            if((conn.Position - toPosInWorld).magnitude < GridExtensions.UnitValueXZ(GridType.Coarse)) {
                toConnSet.Add(conn);
            }
        }
        foreach(IConnectivity conn in toPart.StudMatrixItemList) {
            if((conn.Position - toPosInWorld).magnitude < GridExtensions.UnitValueXZ(GridType.Coarse)) {
                toConnSet.Add(conn);
            }
        }
        if(toConnSet.Count == 0) {
            Debug.Log("toConnSet: " + toConnSet.Count + ", " + toPart.StudMatrixItemList.Count);
            newTransform = Matrix4x4.identity;
            return false;
        }
        #endregion
        IConnectivity tmpConn, targetConn = null;
        tmpConn = null;
        float minDistance = float.MaxValue;
        foreach(IConnectivity fromConn in fromConnSet) {
            foreach(IConnectivity toConn in toConnSet) {
                // The distance on the target side counts five times as much. Example: from 1 and
                // to 2 gives 11, while from 6 and to 0 gives 6, so the second pair wins.
                float distance = (toPosInWorld - toConn.Position).magnitude * 5f + (fromPosInWorld - fromConn.Position).magnitude;
                if(distance < minDistance && fromConn.isConnectableWithRotation(toConn)) {
                    tmpConn = fromConn;
                    targetConn = toConn;
                    minDistance = distance;
                }
            }
        }
        if(tmpConn == null) {
            newTransform = Matrix4x4.identity;
            return false;
        }
        // The success flag of the connection test is passed through; newTransform is set from the
        // result even when the test failed.
        ConnectivityTestResult result = tmpConn.getTransformMatrixForConnection(targetConn);
        newTransform = result.NewTransform;
        return result.IsSuccess;
    }
    /// <summary>
    /// Snap query for a dragged sub-part of a flexible brick. It builds a test transform at the
    /// pointer and runs the screen-space search on it.
    /// </summary>
    public bool getTransformToSnapInForSubBrick(out Matrix4x4 newTransform, Camera viewportCamera, Vector3 pointingPos, LDrawPart draggingSubPart, bool isHitGround) {
        if(!Preferences.Instance.BLStudioConfig.UseSnapIn) {
            newTransform = Matrix4x4.identity;
            return false;
        }
        // Snapping is off while the right or middle mouse button is held.
        if(Input.GetMouseButton(1) || Input.GetMouseButton(2)) {
            newTransform = Matrix4x4.identity;
            return false;
        }

        Matrix4x4 mat;
        // A failed TryGetValue leaves mat as default, but the second lookup overwrites it;
        // identity is used only when neither map has the part.
        if(!SelectionManager.Instance.DraggingTransformMap.TryGetValue(draggingSubPart, out mat) && !SelectionManager.Instance.InitialTransformMap.TryGetValue(draggingSubPart, out mat)) {
            mat = Matrix4x4.identity;
        }
        // When an end node is dragged, the translation moves by the pointer's offset from the drag
        // start. Otherwise it moves so that the dragging mass, placed by mat, lands on
        // pointingPos.
        if(FlexibleBrickManager.Instance.IsDraggingMassAEndNode) {
            mat.SetColumn(3, mat.GetColumn(3) + (Vector4)(pointingPos - SelectionManager.Instance.StartHitPosInWorld));
        }
        else {
            mat.SetColumn(3, mat.GetColumn(3) + (Vector4)(pointingPos - mat.MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.Pos)));
        }
        // Keeps the matrix affine before it is used as a transform.
        mat.m33 = 1.0f;
        List<ConnectivityTestResult> results = getPotentialConnectableTestResultListForSubBrick(viewportCamera, mat, draggingSubPart, pointingPos, isHitGround);
        if(getClosestConnectibleTransformWithCollision(out newTransform, results, draggingSubPart)) {
            return true;
        }
        newTransform = Matrix4x4.identity;
        return false;
    }
    /// <summary>
    /// Snap query for a whole dragged selection. Rotation comes from the part's current dragging
    /// transform, or its initial one, and translation is the hit point on the ground or on a part.
    /// </summary>
    public bool getTransformToSnapIn(out Matrix4x4 newTransform, Camera viewportCamera, bool isHitGround, Vector3 newPartPosOnPart, Vector3 newPartPosOnGround, LDrawPart draggingPart) {
        if(!Preferences.Instance.BLStudioConfig.UseSnapIn) {
            newTransform = Matrix4x4.identity;
            return false;
        }
        if(Input.GetMouseButton(1) || Input.GetMouseButton(2)) {
            newTransform = Matrix4x4.identity;
            return false;
        }

        Matrix4x4 mat;
        // DraggingTransformMap is consulted only when InitialTransformMap has the part; otherwise
        // identity is used.
        if(!SelectionManager.Instance.InitialTransformMap.TryGetValue(draggingPart, out mat)) {
            mat = Matrix4x4.identity;
        }
        else if(SelectionManager.Instance.DraggingTransformMap.ContainsKey(draggingPart)) {
            mat = SelectionManager.Instance.DraggingTransformMap[draggingPart];
        }
        if(isHitGround) {
            // A Vector3 converts to a Vector4 with w = 0, so SetColumn zeroes m33 and the next
            // step restores it to 1.
            mat.SetColumn(3, newPartPosOnGround);
        }
        else {
            mat.SetColumn(3, newPartPosOnPart);
        }
        mat.m33 = 1.0f;
        List<ConnectivityTestResult> results = getPotentialConnectableTestResultList(viewportCamera, isHitGround, mat, draggingPart);
        if(getClosestConnectibleTransformWithCollision(out newTransform, results, draggingPart)) {
            return true;
        }
        newTransform = Matrix4x4.identity;
        return false;
    }
    /// <summary>
    /// Returns the transform of the first result. The lists built by the getPotential methods hold
    /// at most one result, the first successful pair or the ground fallback, so the first is the
    /// only candidate.
    /// </summary>
    private bool getClosestConnectibleTransformWithCollision(out Matrix4x4 newTransform, List<ConnectivityTestResult> potentialTestResults, LDrawPart draggingPart) {
        bool isConnected = true;
        newTransform = Matrix4x4.identity;
        if(potentialTestResults == null || potentialTestResults.Count == 0) {
            return false;
        }
        newTransform = potentialTestResults[0].NewTransform;
        return isConnected;
    }
    /// <summary>
    /// Depth filter for one connection's screen cell. Entries are dropped when Vertex.FastCompare
    /// of their depth against the connection's depth exceeds the CoarseX3 Y unit. The method
    /// returns true if an entry compares beyond that unit the other way. Otherwise it removes
    /// connectable entries of other parts at about the same depth and reports whether any were
    /// removed.
    /// </summary>
    private bool removeHiddenConnInfoOnScreenSpace(HashSet<ConnectivityInfo> connInfoSet, IConnectivity conn, Vector3 connPosInScreenSpace) {
        bool isOnSameDepth = false;
        connInfoSet.RemoveWhere(delegate (ConnectivityInfo item) {
            return Vertex.FastCompare(item.depth, connPosInScreenSpace.z, PRECISION_FLOAT_ZERO) > GridExtensions.UnitValueY(GridType.CoarseX3);
        });
        foreach(ConnectivityInfo info in connInfoSet) {
            if(Vertex.FastCompare(connPosInScreenSpace.z, info.depth, PRECISION_FLOAT_ZERO) > GridExtensions.UnitValueY(GridType.CoarseX3)) {
                return true;
            }
        }
        // For a stud with Altitude 20 the flag needs more than one same-depth match; for other
        // connections one match is enough, and Altitude-20 stud entries are not counted.
        if(conn.ConnType == PhysicalT.Stud && ((MatrixItem)conn).Altitude == 20) {
            if(connInfoSet.RemoveWhere(delegate (ConnectivityInfo item) {
                return Vertex.FastApproximately(item.depth, connPosInScreenSpace.z, PRECISION_FLOAT_ZERO) && item.connectivity.isConnectableWithTransform(conn)
           && conn.OriginalParentPart != item.connectivity.OriginalParentPart;
            }) > 1) {
                isOnSameDepth = true;
            }
        }
        else {
            if(connInfoSet.RemoveWhere(delegate (ConnectivityInfo item) {
                return Vertex.FastApproximately(item.depth, connPosInScreenSpace.z, PRECISION_FLOAT_ZERO) && item.connectivity.isConnectableWithTransform(conn)
           && conn.OriginalParentPart != item.connectivity.OriginalParentPart && !(item.connectivity.ConnType == PhysicalT.Stud && ((MatrixItem)item.connectivity).Altitude == 20);
            }) > 0) {
                isOnSameDepth = true;
            }
        }
        return isOnSameDepth;
    }
    /// <summary>
    /// Prunes each screen cell of the static map. It keeps only entries near the front one in
    /// depth, then flags and removes pairs that are already joined, so occupied connection points
    /// are not offered as snap targets. Hollow-stud flags set here stay on the remaining entries
    /// and are read by filter 2 during the snap search.
    /// </summary>
    private void removeHiddenConnInfoOnScreenSpace(Dictionary<Vector2, HashSet<ConnectivityInfo>> screenSpaceConnInfoDic) {
        ConnectivityInfo nearMostConnInfo = null;
        HashSet<ConnectivityInfo> connInfoSet;
        // Only the value sets are changed while the keys are enumerated, which the dictionary
        // allows.
        foreach(Vector2 screenPos in screenSpaceConnInfoDic.Keys) {
            connInfoSet = screenSpaceConnInfoDic[screenPos];
            nearMostConnInfo = null;
            foreach(ConnectivityInfo info in connInfoSet) {
                if(nearMostConnInfo == null) {
                    nearMostConnInfo = info;
                    continue;
                }
                // Screen depth grows with distance from the camera, so the smallest depth is the
                // front-most entry.
                if(nearMostConnInfo.depth > info.depth) {
                    nearMostConnInfo = info;
                }
            }
            if(nearMostConnInfo != null) {
                // Entries whose FastCompare against the front depth exceeds the CoarseX3 Y unit
                // lie behind it and are dropped.
                connInfoSet.RemoveWhere(delegate (ConnectivityInfo item) {
                    return Vertex.FastCompare(item.depth, nearMostConnInfo.depth, PRECISION_FLOAT_ZERO) > GridExtensions.UnitValueY(GridType.CoarseX3);
                });
            }
            #region CHECK AN OPENEND SNAP IN CASE IN WHICH CON IS CONNECTING TO A HOLE AND IS CONNECTING TO AXLE IN EVEN IF THE CONN'S DEPTH ARE NOT EQUAL
            // Copied to a list so the pair loops can index it.
            List<ConnectivityInfo> connInfoList = new List<ConnectivityInfo>(connInfoSet);
            for(int i = 0; i < connInfoList.Count; i++) {
                ConnectivityInfo info = connInfoList[i];
                bool isHollowStud = info.connectivity.ConnType == PhysicalT.Stud && ((MatrixItem)info.connectivity).Altitude == 20;
                // j starts at 0, so each pair is tested from both sides and each entry also
                // against itself; the parent-part check keeps that from counting as a connection.
                for(int j = 0; j < connInfoList.Count; j++) {
                    ConnectivityInfo connectInfo = connInfoList[j];
                    // A pair counts as joined when both are at about the same depth, connectable
                    // with their current transforms, and from different original parts.
                    if(Vertex.FastApproximately(info.depth, connectInfo.depth, PRECISION_FLOAT_ZERO) && info.connectivity.isConnectableWithTransform(connectInfo.connectivity)
                        && info.connectivity.OriginalParentPart != connectInfo.connectivity.OriginalParentPart) {
                        // The partner is flagged as occupied unless it is an Altitude-20 stud,
                        // whose own flags are set when it is the outer entry.
                        if(!(connectInfo.connectivity.ConnType == PhysicalT.Stud && ((MatrixItem)connectInfo.connectivity).Altitude == 20)) {
                            connectInfo.IsConnectingToOther = true;
                        }
                        // An Altitude-20 stud records what it is joined to: the bar flag for a
                        // partner with Altitude 30, the hole flag for any other partner.
                        if(isHollowStud) {
                            if(((MatrixItem)connectInfo.connectivity).Altitude == 30) {
                                info.IsHollowStudConnectingToBar = true;
                            }
                            else {
                                info.IsHollowStudConnectingToHole = true;
                            }
                        }
                        else {
                            info.IsConnectingToOther = true;
                        }
                    }
                }
                // An Altitude-20 stud counts as occupied only once it is joined to both kinds;
                // with one kind it stays as a target, and its flag restricts partners in filter 2.
                if(isHollowStud) {
                    if(info.IsHollowStudConnectingToBar && info.IsHollowStudConnectingToHole) {
                        info.IsConnectingToOther = true;
                    }
                }
            }
            // Removes every entry flagged as joined.
            connInfoSet.RemoveWhere(delegate (ConnectivityInfo item) {
                bool isConnectingToOther = true;
                return item.IsConnectingToOther == isConnectingToOther;
            });
            #endregion
        }
    }
    /// <summary>
    /// Adds one screen-cell entry per visible matrix item. The item's world position is projected,
    /// its x and y are rounded to the Medium grid, and its screen depth is kept. Entries are
    /// appended, so the caller clears the map first.
    /// </summary>
    private void UpdateScreenPosToConnectivityMap(Camera viewportCamera, ICollection<MatrixItem> matrixItemList) {
        HashSet<ConnectivityInfo> connInfoSet;
        #region INITIAL INFO SET FOR SCREEN POS
        Vector3 screenPosOfConn;
        bool isEditingSubmodelOrAssembly = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly;
        Matrix4x4 parentCombinedMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
        foreach(MatrixItem matrixItem in matrixItemList) {
            // A selected item is kept only while a flexible brick is active and the item is not on
            // the brick being dragged.
            if(matrixItem.ParentPart.IsSelected) {
                if(FlexibleBrickManager.Instance.ActiveFlexibleBrick == null || SelectionManager.Instance.DraggingBrick == matrixItem.OriginalParentPart) {
                    continue;
                }
            }
            if(matrixItem.ParentPart.IsHided || matrixItem.OriginalParentPart.IsHided) {
                continue;
            }
            // Items with OccupiedArea below 4 are never snap targets.
            if(matrixItem.OccupiedArea < 4) {
                continue;
            }
            Vector3 pos;
            // While a submodel or assembly is edited, positions are taken through the parent's
            // combined transform before projecting.
            if(isEditingSubmodelOrAssembly) {
                pos = parentCombinedMatrix.MultiplyPoint3x4(matrixItem.Position);
            }
            else {
                pos = matrixItem.Position;
            }
            screenPosOfConn = viewportCamera.WorldToScreenPoint(pos);
            // Rect.Contains with a Vector3 tests only x and y, so this drops points outside the
            // camera's pixel rectangle.
            if(!viewportCamera.pixelRect.Contains(screenPosOfConn)) {
                continue;
            }
            screenPosOfConn.x = GridExtensions.RoundToGridUnit(GridType.Medium, screenPosOfConn.x);
            screenPosOfConn.y = GridExtensions.RoundToGridUnit(GridType.Medium, screenPosOfConn.y);
            Vector2 screenPos = new Vector2(screenPosOfConn.x, screenPosOfConn.y);
            if(!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(screenPos, out connInfoSet)) {
                connInfoSet = new HashSet<ConnectivityInfo>();
                m_screenPosInMediumToConnectivityInfoListMap[screenPos] = connInfoSet;
            }
            ConnectivityInfo info = new ConnectivityInfo();
            info.connectivity = matrixItem;
            info.depth = screenPosOfConn.z;
            connInfoSet.Add(info);
        }
        #endregion
    }
    /// <summary>
    /// Same as the matrix item overload, but a connection with length is sampled in screen space
    /// from its head toward its tail, with one entry per sample.
    /// </summary>
    private void UpdateScreenPosToConnectivityMap(Camera viewportCamera, ICollection<IConnectivity> connList) {
        HashSet<ConnectivityInfo> connInfoSet;
        Vector3 screenPosOfConn;
        #region INITIAL INFO SET FOR SCREEN POS
        Vector3 head, tail;
        bool isEditingSubmodelOrAssembly = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly;
        Matrix4x4 parentCombinedMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
        foreach(IConnectivity conn in connList) {
            if(conn.ParentPart.IsSelected) {
                if(FlexibleBrickManager.Instance.ActiveFlexibleBrick == null || SelectionManager.Instance.DraggingBrick == conn.OriginalParentPart) {
                    continue;
                }
            }
            if(conn.ParentPart.IsHided || conn.OriginalParentPart.IsHided) {
                continue;
            }
            if(conn.Length != 0) {
                if(!isEditingSubmodelOrAssembly) {
                    head = viewportCamera.WorldToScreenPoint(conn.Position);
                    // The tail is the far end, Length units behind Position along DirectionVector.
                    tail = viewportCamera.WorldToScreenPoint(conn.Position + conn.DirectionVector * conn.Length * -1);
                }
                else {
                    head = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(conn.Position));
                    tail = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(conn.Position + conn.DirectionVector * conn.Length * -1));
                }
                Vector3 v = tail - head;
                float mag = Vector2.Distance(head, tail);
                // Steps of one Medium XZ unit along the projected segment, starting at the head.
                // Example with a step of 10 and a 25-pixel segment: samples at 0, 10 and 20, so
                // the tail itself is not sampled unless the length is a whole number of steps.
                for(int k = 0; k <= mag; k += GridExtensions.UnitValueXZ(GridType.Medium)) {
                    // v keeps its z component, so each sample's depth is interpolated along with
                    // its screen position.
                    screenPosOfConn = head + k * v / mag;
                    if(!viewportCamera.pixelRect.Contains(screenPosOfConn)) {
                        continue;
                    }
                    screenPosOfConn.x = GridExtensions.RoundToGridUnit(GridType.Medium, screenPosOfConn.x);
                    screenPosOfConn.y = GridExtensions.RoundToGridUnit(GridType.Medium, screenPosOfConn.y);
                    Vector2 screenPos = new Vector2(screenPosOfConn.x, screenPosOfConn.y);
                    if(!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(screenPos, out connInfoSet)) {
                        connInfoSet = new HashSet<ConnectivityInfo>();
                        m_screenPosInMediumToConnectivityInfoListMap[screenPos] = connInfoSet;
                    }
                    ConnectivityInfo info = new ConnectivityInfo();
                    info.connectivity = conn;
                    info.depth = screenPosOfConn.z;
                    connInfoSet.Add(info);
                }
            }
            else {
                // Point connection: one entry, projected like a matrix item.
                if(isEditingSubmodelOrAssembly) {
                    screenPosOfConn = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(conn.Position));
                }
                else {
                    screenPosOfConn = viewportCamera.WorldToScreenPoint(conn.Position);
                }
                if(!viewportCamera.pixelRect.Contains(screenPosOfConn)) {
                    continue;
                }
                screenPosOfConn.x = GridExtensions.RoundToGridUnit(GridType.Medium, screenPosOfConn.x);
                screenPosOfConn.y = GridExtensions.RoundToGridUnit(GridType.Medium, screenPosOfConn.y);
                Vector2 screenPos = new Vector2(screenPosOfConn.x, screenPosOfConn.y);
                if(!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(screenPos, out connInfoSet)) {
                    connInfoSet = new HashSet<ConnectivityInfo>();
                    m_screenPosInMediumToConnectivityInfoListMap[screenPos] = connInfoSet;
                }
                ConnectivityInfo info = new ConnectivityInfo();
                info.connectivity = conn;
                info.depth = screenPosOfConn.z;
                connInfoSet.Add(info);
            }
        }
        #endregion
    }
    #region INVALID CONNECTIVITY ORIENTATION CHECK
    /// <summary>
    /// Refreshes orientation info for every part marked stale. Parts that are not selected are then
    /// marked valid.
    /// </summary>
    private void UpdateInvalidConnectivityOrientationInfo() {
        bool valid = false;
        // Keys are copied so the dictionary can be written inside the loop.
        List<LDrawPart> invalidPartList = new List<LDrawPart>(m_allPartToValidMap.Keys);
        foreach(LDrawPart part in invalidPartList) {
            if(!m_allPartToValidMap.TryGetValue(part, out valid)) {
                valid = false;
            }
            if(valid) {
                continue;
            }
            foreach(IConnectivity connectivity in part.ConnectivityList) {
                connectivity.updateConnectivityOrientationInfo();
            }
            foreach(MatrixItem matrixItem in part.StudMatrixItemList) {
                matrixItem.updateConnectivityOrientationInfo();
            }
            foreach(MatrixItem matrixItem in part.HoleMatrixItemList) {
                matrixItem.updateConnectivityOrientationInfo();
            }
            // Selected parts stay invalid so their cells and links are refreshed later.
            if(!part.IsSelected) {
                m_allPartToValidMap[part] = true;
            }
        }
    }
    #endregion
    /// <summary>
    /// Rebuilds the static screen map only when dirty. The camera given is used only when a rebuild
    /// happens, so a camera change must also set the flag, as onViewportChanged does.
    /// </summary>
    public void UpdateScreenPosToConnectivityMap(Camera viewportCamera) {
        if(!isNeedToUpdateScreenPosToConnectivityMap) {
            return;
        }
        #region INITIAL INFO SET FOR SCREEN POS
        // Cleared first because the overloads below only append.
        m_screenPosInMediumToConnectivityInfoListMap.Clear();
        // Stale parts get fresh orientation info before their positions are projected.
        UpdateInvalidConnectivityOrientationInfo();
        #region UPDATE SCREEN POS TO CONNECTIVITY MAP
        UpdateScreenPosToConnectivityMap(viewportCamera, m_allMatrixItemSet);
        UpdateScreenPosToConnectivityMap(viewportCamera, m_allConnectivitySet);
        #region REORGANIZE SCREEN POS TO CONNECTIVITY MAP
        // Pruning runs after both kinds are projected, so joined pairs of a matrix item and
        // another connectivity are found too.
        removeHiddenConnInfoOnScreenSpace(m_screenPosInMediumToConnectivityInfoListMap);
        #endregion
        #endregion
        isNeedToUpdateScreenPosToConnectivityMap = false;
        if(onUpdated != null) {
            onUpdated();
        }
        #endregion
    }
    /// <summary>
    /// Builds the screen map of the dragged connections for one query. It may also return a ground
    /// connection result for the first suitable hole. The map is cleared on every call, and the
    /// ground result is null when no hole qualifies.
    /// </summary>
    private ConnectivityTestResult UpdateScreenPosToConnMapForDraggingParts(Camera viewportCamera, ICollection<IConnectivity> draggingConnList, Dictionary<LDrawPart, Matrix4x4> draggingPartsTransformMap, bool isHitGround) {
        m_draggingPartScreenPosToConnectivityInfoSetMap.Clear();
        ConnectivityTestResult extraResult = null;
        Vector3 screenPos;
        bool hasAddedHole = false;
        HashSet<ConnectivityInfo> connInfoSet;
        Vector3 conn_head, conn_tail;
        bool isEditingSubmodelOrAssembly = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly;
        Matrix4x4 parentCombinedMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

        bool isHidedGround = GameWorld.Current.IsHidedGround;
        // Pointer in screen space; the pointing position is always taken through the parent's
        // combined transform.
        Vector2 mousePoint = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(SelectionManager.Instance.PointingPosInWorld));
        float zoomScale = viewportCamera.GetComponent<OrbitControl>().ZoomScale;
        // Scales the pick radius with zoom: a ZoomScale of 4 halves the CoarseX15 radius, and a
        // ZoomScale of 1 doubles it.
        zoomScale = 2 / zoomScale;
        int threshold = GridExtensions.UnitValueXZ(GridType.CoarseX15);
        // Holding Shift narrows the radius to the CoarseX3 unit.
        if(KeyboardShortCutManager.IsShift) {
            threshold = GridExtensions.UnitValueXZ(GridType.CoarseX3);
        }
        // The integer cast truncates, so a fractional pixel radius is rounded down.
        threshold = (int)(threshold * zoomScale);
        foreach(IConnectivity conn in draggingConnList) {
            if(conn.Length != 0) {
                if(!isEditingSubmodelOrAssembly) {
                    conn_head = viewportCamera.WorldToScreenPoint(conn.Position);
                    conn_tail = viewportCamera.WorldToScreenPoint(conn.Position + conn.DirectionVector * conn.Length * -1);
                }
                else {
                    conn_head = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(conn.Position));
                    conn_tail = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(conn.Position + conn.DirectionVector * conn.Length * -1));
                }
                Vector3 conn_v = conn_tail - conn_head;
                float conn_mag = Vector2.Distance(conn_head, conn_tail);
                for(int k = 0; k <= conn_mag; k += GridExtensions.UnitValueXZ(GridType.Medium)) {
                    screenPos = conn_head + k * conn_v / conn_mag;
                    if(!viewportCamera.pixelRect.Contains(screenPos)) {
                        continue;
                    }
                    // Only samples within the pick radius of the pointer are kept. Point
                    // connections are not tested here; they were already filtered by world
                    // distance in the Collect step.
                    if(((Vector2)screenPos - mousePoint).magnitude > threshold) {
                        continue;
                    }
                    screenPos.x = GridExtensions.RoundToGridUnit(GridType.Medium, screenPos.x);
                    screenPos.y = GridExtensions.RoundToGridUnit(GridType.Medium, screenPos.y);

                    Vector2 vector = new Vector2(screenPos.x, screenPos.y);
                    if(!m_draggingPartScreenPosToConnectivityInfoSetMap.TryGetValue(vector, out connInfoSet)) {
                        connInfoSet = new HashSet<ConnectivityInfo>();
                        m_draggingPartScreenPosToConnectivityInfoSetMap[vector] = connInfoSet;
                    }
                    ConnectivityInfo info = new ConnectivityInfo();
                    info.connectivity = conn;
                    info.depth = screenPos.z;
                    connInfoSet.Add(info);
                }
            }
            else {
                #region ADD A EXTRA HOLE TO THE SALF WORLD VERTICAL
                // At most one ground hole is chosen: ground visible, pointer over ground, a
                // Hole-type point connection, and none accepted yet.
                if(!hasAddedHole && !isHidedGround && isHitGround && conn.ConnType == PhysicalT.Hole) {
                    Vector3 connPos;
                    if(!isEditingSubmodelOrAssembly) {
                        connPos = conn.Position;
                    }
                    else {
                        connPos = parentCombinedMatrix.MultiplyPoint3x4(conn.Position);
                    }
                    // The hole must lie at or above the ground level minus one MediumFine Y unit.
                    if(connPos.y >= Ground.GroundYForDraggingBrick - GridExtensions.UnitValueY(GridType.MediumFine)) {
                        // Temporary part with no name to carry a single ground stud; it is not
                        // registered anywhere.
                        LDrawPart tmpPart = new LDrawPart();
                        tmpPart.PartName = null;
                        Vector3 localPos = connPos;
                        // The stud spot is the hole snapped to the Coarse grid, at the plate
                        // height of the ground.
                        localPos = GridExtensions.RoundToGridUnit(GridType.Coarse, localPos);
                        localPos.y = GridExtensions.RoundToGridUnitY(GridType.Medium_Plate, Ground.GroundYForDraggingBrick);
                        MatrixItem item = new MatrixItem() {
                            RowIndex = 1,
                            ColumnIndex = 1,
                        };
                        // Subtracts the local position of a row-1, column-1 item, so the stud
                        // built below lands exactly on the snapped spot.
                        localPos = localPos - item.LocalPosition;
                        Matrix4x4 invertMat = parentCombinedMatrix.inverse;
                        // Converted into the edited parent's space, because the dragged
                        // connections are expressed there.
                        localPos = invertMat.MultiplyPoint3x4(localPos);
                        tmpPart.TransformMatrix = Matrix4x4.TRS(localPos, Matrix4x4Utility.getQuaternionFromTransformMatrix(invertMat), Vector3.one);
                        MatrixItem centralStud = new MatrixItem(new Stud() {
                            ParentPart = tmpPart
                        }) {
                            // A single stud with OccupiedArea 4, the same size that dragged studs
                            // are required to have.
                            Altitude = -2,
                            OriginalOccupiedArea = 4,
                            OccupiedArea = 4,
                            RowIndex = 1,
                            ColumnIndex = 1
                        };
                        centralStud.updateConnectivityOrientationInfo();
                        if(conn.isConnectableWithRotation(centralStud)) {
                            // Computed against the dragged part's test transform with zero depth
                            // difference. This lookup needs the part in draggingPartsTransformMap.
                            extraResult = conn.getTransformMatrixForConnection(viewportCamera, 0, draggingPartsTransformMap[conn.ParentPart], centralStud);
                            hasAddedHole = true;
                        }
                        else {
                            // If this hole does not fit, the result is reset and later holes are
                            // still tried.
                            extraResult = null;
                        }
                    }
                }
                #endregion
                #region CALCULATING SCREEN POS OF THE CONN
                // Every point connection, ground hole included, also goes into the dragging screen
                // map.
                if(isEditingSubmodelOrAssembly) {
                    screenPos = viewportCamera.WorldToScreenPoint(parentCombinedMatrix.MultiplyPoint3x4(conn.Position));
                }
                else {
                    screenPos = viewportCamera.WorldToScreenPoint(conn.Position);
                }
                if(!viewportCamera.pixelRect.Contains(screenPos)) {
                    continue;
                }
                screenPos.x = GridExtensions.RoundToGridUnit(GridType.Medium, screenPos.x);
                screenPos.y = GridExtensions.RoundToGridUnit(GridType.Medium, screenPos.y);
                Vector2 screenPos2 = new Vector2(screenPos.x, screenPos.y);
                if(!m_draggingPartScreenPosToConnectivityInfoSetMap.TryGetValue(screenPos2, out connInfoSet)) {
                    connInfoSet = new HashSet<ConnectivityInfo>();
                    m_draggingPartScreenPosToConnectivityInfoSetMap[screenPos2] = connInfoSet;
                }
                ConnectivityInfo info = new ConnectivityInfo();
                info.connectivity = conn;
                info.depth = screenPos.z;
                connInfoSet.Add(info);
                #endregion
            }
        }
        return extraResult;
    }
    /// <summary>
    /// Puts the whole selection at a test position. Each selected part keeps its offset from the
    /// dragged part, so the selection moves rigidly. Its connections get orientations for that
    /// transform, and those near the pointer are kept.
    /// </summary>
    private void CollectDraggingConnListAndTransformMap(Vector3 testPos, LDrawPart draggingPart) {
        m_draggingConnList.Clear();
        m_draggingPartsTransformMap.Clear();
        List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;
        Vector3 pos = testPos;
        Vector3 localPos;
        Matrix4x4 testMat;
        // The pointer moves by the same delta as the dragged part, so distances below are measured
        // in the test placement.
        Vector3 worldMousePos = SelectionManager.Instance.PointingPosInWorld + testPos - draggingPart.Position;
        // This radius is compared with world distances and is not scaled by zoom, unlike the
        // screen radius used later.
        int threshold = GridExtensions.UnitValueXZ(GridType.CoarseX15);
        if(KeyboardShortCutManager.IsShift) {
            threshold = GridExtensions.UnitValueXZ(GridType.CoarseX3);
        }
        for(int i = 0; i < selectingList.Count; i++) {
            #region CALCULATE TEST TRANSFORM
            LDrawPart selectingPart = selectingList[i];
            localPos = selectingPart.Position - draggingPart.Position;
            // The rotation comes from the dragging transform only when the part also has an
            // initial transform; otherwise identity is used.
            if(!SelectionManager.Instance.InitialTransformMap.TryGetValue(selectingPart, out testMat)) {
                testMat = Matrix4x4.identity;
            }
            else if(SelectionManager.Instance.DraggingTransformMap.ContainsKey(selectingPart)) {
                testMat = SelectionManager.Instance.DraggingTransformMap[selectingPart];
            }
            // The translation is replaced; m33 is then reset because the Vector3 conversion sets w
            // to 0.
            testMat.SetColumn(3, (localPos + pos));
            testMat.m33 = 1f;
            m_draggingPartsTransformMap.Add(selectingPart, testMat);
            #endregion
            if(selectingPart.ConnectivityList == null) {
                continue;
            }
            #region 收集待连接的积木块Connectivity和积木块上已有的积木块
            foreach(IConnectivity conn in selectingPart.ConnectivityList) {
                // Overwrites the connection's cached orientation with the test placement; the part
                // stays marked stale until dragging ends and it is re-indexed.
                conn.updateConnectivityOrientationInfo(testMat);
                if(conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Stud) {
                    continue;
                }
                // Connections with length are kept at any distance; point connections must be
                // within the radius.
                if(conn.Length <= 0 && (conn.Position - worldMousePos).magnitude > threshold) {
                    continue;
                }
                m_draggingConnList.Add(conn);
            }
            foreach(MatrixItem matrixItem in selectingPart.StudMatrixItemList) {
                // Only studs with OccupiedArea 4 can be dragged onto something, matching the
                // targets the screen map keeps.
                if(matrixItem.OccupiedArea != 4) {
                    continue;
                }
                matrixItem.updateMatrixOrientationInfo(testMat);
                if((matrixItem.Position - worldMousePos).magnitude < threshold) {
                    m_draggingConnList.Add(matrixItem);
                }
            }
            foreach(MatrixItem matrixItem in selectingPart.HoleMatrixItemList) {
                matrixItem.updateMatrixOrientationInfo(testMat);
                if((matrixItem.Position - worldMousePos).magnitude < threshold) {
                    m_draggingConnList.Add(matrixItem);
                }
            }
            #endregion
        }
    }
    /// <summary>
    /// Single-part version for a flexible sub-part with a given test transform; no distance filter
    /// is applied.
    /// </summary>
    private void CollectDraggingConnListAndTransformMapForSubBrick(Matrix4x4 testTransform, LDrawPart draggingSubPart) {
        m_draggingConnList.Clear();
        m_draggingPartsTransformMap.Clear();
        m_draggingPartsTransformMap.Add(draggingSubPart, testTransform);
        if(draggingSubPart.ConnectivityList == null) {
            return;
        }
        // Dragging an end node uses the sub-part's own connections, area-4 studs and holes.
        if(FlexibleBrickManager.Instance.IsDraggingMassAEndNode) {
            foreach(IConnectivity conn in draggingSubPart.ConnectivityList) {
                conn.updateConnectivityOrientationInfo(testTransform);
                if(conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Stud) {
                    continue;
                }
                m_draggingConnList.Add(conn);
            }
            foreach(MatrixItem matrixItem in draggingSubPart.StudMatrixItemList) {
                if(matrixItem.OccupiedArea != 4) {
                    continue;
                }
                matrixItem.updateMatrixOrientationInfo(testTransform);
                m_draggingConnList.Add(matrixItem);
            }
            foreach(MatrixItem matrixItem in draggingSubPart.HoleMatrixItemList) {
                matrixItem.updateMatrixOrientationInfo(testTransform);
                m_draggingConnList.Add(matrixItem);
            }
        }
        else {
            // Otherwise only the dragging mass's connections are used, and only when the active
            // brick's model has a control-point connection; else the list stays empty.
            if(FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.ControlPointConnForFlexiblePart != null) {
                m_draggingConnList.AddRange(FlexibleBrickManager.Instance.GetConnectivityListForDraggingMass());
                foreach(IConnectivity info in m_draggingConnList) {
                    info.updateConnectivityOrientationInfo(testTransform);
                }
            }
        }
    }
    /// <summary>
    /// Runs one snap query. The static screen map is refreshed if dirty and the dragged connections
    /// are collected and projected. Each dragged entry is paired with connectable static entries
    /// within testRegion cells, the pairs are sorted, and the first that yields a transform is
    /// kept. The ground result is used only when nothing else succeeds.
    /// </summary>
    private List<ConnectivityTestResult> getPotentialConnectableTestResultList(Camera viewportCamera, bool isHitGround, Matrix4x4 testTransform, LDrawPart draggingPart) {
        List<ConnectivityTestResult> potentialTestResults = new List<ConnectivityTestResult>();
        if(viewportCamera == null) {
            return potentialTestResults;
        }
        #region INITIAL INFO SET FOR SCREEN POS
        // Rebuilds the static map only when dirty, so consecutive drag frames reuse it.
        UpdateScreenPosToConnectivityMap(viewportCamera);
        #endregion
        CollectDraggingConnListAndTransformMap(testTransform.GetColumn(3), draggingPart);
        ConnectivityTestResult result = UpdateScreenPosToConnMapForDraggingParts(viewportCamera, m_draggingConnList, m_draggingPartsTransformMap, isHitGround);
        #region SEARCH FOR THE BETTER CONNECTION BETWEEN CONN PAIR
        // With either map empty, only the ground result can apply.
        if(m_draggingPartScreenPosToConnectivityInfoSetMap.Keys.Count == 0
            || m_screenPosInMediumToConnectivityInfoListMap.Keys.Count == 0) {
            #region HANDLE THE SITUATION OF CONNECTING TO GROUND
            if(result != null) {
                // Results hold a delta, which is turned into a full transform by multiplying it
                // with the test transform.
                result.NewTransform = result.NewTransform * testTransform;
                potentialTestResults.Add(result);
            }
            #endregion
            return potentialTestResults;
        }
        List<ConnectivityTestCase> testCase = new List<ConnectivityTestCase>();
        HashSet<ConnectivityInfo> draggingConnInfoList, sourceTestConnInfoList;
        float zoomFactor = viewportCamera.GetComponent<OrbitControl>().ZoomScale;
        // Math.Round rounds halves to even: a ZoomScale of 0.8 gives 2.5, which becomes 2, so the
        // search square is 5 by 5 cells.
        testRegion = (int)System.Math.Round(2 / zoomFactor);
        if(offsets == null || prevTestRegion != testRegion) {
            prevTestRegion = testRegion;
            if(offsets == null) {
                offsets = new List<Vector2>();
            }
            else {
                offsets.Clear();
            }
            float unitValue = GridExtensions.UnitValueXZ(GridType.Medium);
            for(int x1 = -testRegion; x1 <= testRegion; x1++) {
                for(int y1 = -testRegion; y1 <= testRegion; y1++) {
                    offsets.Add(new Vector2(unitValue * x1, unitValue * y1));
                }
            }
        }
        ConnectivityTestCase testCaseItem;
        Dictionary<ConnectivityInfo, ConnectivityTestCase> relativeScreenMap = new Dictionary<ConnectivityInfo, ConnectivityTestCase>();
        // Each dragged entry looks at its own cell plus every offset cell in the static map.
        foreach(Vector2 draggingConValidPos in m_draggingPartScreenPosToConnectivityInfoSetMap.Keys) {
            draggingConnInfoList = m_draggingPartScreenPosToConnectivityInfoSetMap[draggingConValidPos];
            foreach(ConnectivityInfo draggingConnInfo in draggingConnInfoList) {
                relativeScreenMap.Clear();
                foreach(Vector2 offset in offsets) {
                    if(!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(draggingConValidPos + offset, out sourceTestConnInfoList)) {
                        continue;
                    }
                    foreach(ConnectivityInfo sourceTestConnInfo in sourceTestConnInfoList) {
                        #region  Filter
                        // filter 0 : has the relative source test conn info of the testing screen pos been added;
                        if(relativeScreenMap.ContainsKey(sourceTestConnInfo)) {
                            continue;
                        }
                        // filter 1 : is not connectable, exclude;
                        if(!sourceTestConnInfo.connectivity.isConnectable(draggingConnInfo.connectivity)) {
                            continue;
                        }
                        //Filter 2 : if the dragging is  hollow stud, the sourceTest connInfo should not be a bar
                        if(sourceTestConnInfo.IsHollowStudConnectingToBar && ((MatrixItem)draggingConnInfo.connectivity).Altitude == 30) {
                            continue;
                        }
                        if(sourceTestConnInfo.IsHollowStudConnectingToHole && ((MatrixItem)draggingConnInfo.connectivity).Altitude != 30) {
                            continue;
                        }
                        if(draggingConnInfo.IsHollowStudConnectingToBar && ((MatrixItem)sourceTestConnInfo.connectivity).Altitude == 30) {
                            continue;
                        }
                        if(draggingConnInfo.IsHollowStudConnectingToHole && ((MatrixItem)sourceTestConnInfo.connectivity).Altitude != 30) {
                            continue;
                        }
                        #endregion
                        testCaseItem = new ConnectivityTestCase();
                        testCaseItem.connInfoFrom = draggingConnInfo;
                        testCaseItem.connInfoTo = sourceTestConnInfo;
                        // The offset length is used as the screen distance, not the distance
                        // between the exact projected points.
                        testCaseItem.ScreenDistance = offset.magnitude;
                        testCase.Add(testCaseItem);
                        relativeScreenMap.Add(sourceTestConnInfo, testCaseItem);
                    }
                }
            }
        }
        // Pairs more than 15 screen units apart in distance are ordered by distance alone; closer
        // ones add half the depth difference of their targets. Example: distances 10 and 20 with
        // target depths 5 and 30 give -10 - 12.5 = -22.5, so the first pair sorts first.
        testCase.Sort(delegate (ConnectivityTestCase x, ConnectivityTestCase y) {
            float res = x.ScreenDistance - y.ScreenDistance;
            if(res <= -15f) {
                return -1;
            }
            else if(res >= 15f) {
                return 1;
            }
            res += (x.connInfoTo.depth - y.connInfoTo.depth) / 2;
            if(res < 0) {
                return -1;
            }
            else if(res > 0) {
                return 1;
            }
            return 0;
        });
        #region TEST CONNECTIBLE
        ConnectivityTestCase testCaseTmpInfo;
        // Pairs are tried in sorted order; the first one that passes the rotation test and gives a
        // successful transform is kept, and the loop stops.
        for(int i = 0; i < testCase.Count; i++) {
            testCaseTmpInfo = testCase[i];
            //only one at the moment;
            if(testCaseTmpInfo.connInfoFrom.connectivity.isConnectableWithRotation(testCaseTmpInfo.connInfoTo.connectivity)) {
                float depthDistance = testCaseTmpInfo.connInfoFrom.depth - testCaseTmpInfo.connInfoTo.depth;
                // The depth difference between the two screen entries is passed to
                // getTransformMatrixForConnection together with the parent part's test transform.
                ConnectivityTestResult ret = testCaseTmpInfo.connInfoFrom.connectivity.getTransformMatrixForConnection(viewportCamera, depthDistance, m_draggingPartsTransformMap[testCaseTmpInfo.connInfoFrom.connectivity.ParentPart], testCaseTmpInfo.connInfoTo.connectivity);
                if(ret.IsSuccess) {
                    potentialTestResults.Add(ret);
                    break;
                }
            }
        }
        #endregion
        #endregion
        #region HANDLE THE SITUATION OF CONNECTING TO GROUND
        // The ground result is only a fallback when no pair succeeded.
        if(result != null && potentialTestResults.Count == 0) {
            potentialTestResults.Add(result);
        }
        #endregion
        #region CONVERT THE DELTA TRANSFORM TO THE CURRENT TRANSFORM
        // Every result's delta is turned into a transform by multiplying it with the test
        // transform.
        foreach(ConnectivityTestResult info in potentialTestResults) {
            info.NewTransform = info.NewTransform * testTransform;
        }
        #endregion
        return potentialTestResults;
    }
    /// <summary>
    /// Same search as getPotentialConnectableTestResultList; only the collect step differs, using
    /// the sub-part's given test transform.
    /// </summary>
    private List<ConnectivityTestResult> getPotentialConnectableTestResultListForSubBrick(Camera viewportCamera, Matrix4x4 testTransform, LDrawPart draggingSubPart, Vector3 pointingPos, bool isHitGround) {
        List<ConnectivityTestResult> potentialTestResults = new List<ConnectivityTestResult>();
        if(viewportCamera == null) {
            return potentialTestResults;
        }
        #region INITIAL INFO SET FOR SCREEN POS
        UpdateScreenPosToConnectivityMap(viewportCamera);
        #endregion
        // Fills the scratch list and transform map for the sub-part only.
        CollectDraggingConnListAndTransformMapForSubBrick(testTransform, draggingSubPart);
        ConnectivityTestResult result = UpdateScreenPosToConnMapForDraggingParts(viewportCamera, m_draggingConnList, m_draggingPartsTransformMap, isHitGround);
        #region SEARCH FOR THE BETTER CONNECTION BETWEEN CONN PAIR
        // With either map empty, only the ground result can apply.
        if(m_draggingPartScreenPosToConnectivityInfoSetMap.Keys.Count == 0
            || m_screenPosInMediumToConnectivityInfoListMap.Keys.Count == 0) {
            #region HANDLE THE SITUATION OF CONNECTING TO GROUND
            if(result != null) {
                result.NewTransform = result.NewTransform * testTransform;
                potentialTestResults.Add(result);
            }
            #endregion
            return potentialTestResults;
        }
        List<ConnectivityTestCase> testCase = new List<ConnectivityTestCase>();
        HashSet<ConnectivityInfo> draggingConnInfoList, sourceTestConnInfoList;
        float zoomFactor = viewportCamera.GetComponent<OrbitControl>().ZoomScale;
        // Search radius from zoom, rounded half to even as above; the cached offsets are shared
        // with the whole-selection search.
        testRegion = (int)System.Math.Round(2 / zoomFactor);
        if(offsets == null || prevTestRegion != testRegion) {
            prevTestRegion = testRegion;
            if(offsets == null) {
                offsets = new List<Vector2>();
            }
            else {
                offsets.Clear();
            }
            float unitValue = GridExtensions.UnitValueXZ(GridType.Medium);
            for(int x1 = -testRegion; x1 <= testRegion; x1++) {
                for(int y1 = -testRegion; y1 <= testRegion; y1++) {
                    offsets.Add(new Vector2(unitValue * x1, unitValue * y1));
                }
            }
        }
        ConnectivityTestCase testCaseItem;
        Dictionary<ConnectivityInfo, ConnectivityTestCase> relativeScreenMap = new Dictionary<ConnectivityInfo, ConnectivityTestCase>();
        foreach(Vector2 draggingConValidPos in m_draggingPartScreenPosToConnectivityInfoSetMap.Keys) {
            draggingConnInfoList = m_draggingPartScreenPosToConnectivityInfoSetMap[draggingConValidPos];
            foreach(ConnectivityInfo draggingConnInfo in draggingConnInfoList) {
                relativeScreenMap.Clear();
                foreach(Vector2 offset in offsets) {
                    if(!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(draggingConValidPos + offset, out sourceTestConnInfoList)) {
                        continue;
                    }
                    // Same filters as the whole-selection search: one test case per static entry
                    // and dragged entry, connectable only, and the Altitude-20 stud rules.
                    foreach(ConnectivityInfo sourceTestConnInfo in sourceTestConnInfoList) {
                        #region  Filter
                        // filter 0 : has the relative source test conn info of the testing screen pos been added;
                        if(relativeScreenMap.ContainsKey(sourceTestConnInfo)) {
                            continue;
                        }
                        // filter 1 : is not connectable, exclude;
                        if(!sourceTestConnInfo.connectivity.isConnectable(draggingConnInfo.connectivity)) {
                            continue;
                        }
                        //Filter 2 : if the dragging is  hollow stud, the sourceTest connInfo should not be a bar
                        if(sourceTestConnInfo.IsHollowStudConnectingToBar && ((MatrixItem)draggingConnInfo.connectivity).Altitude == 30) {
                            continue;
                        }
                        if(sourceTestConnInfo.IsHollowStudConnectingToHole && ((MatrixItem)draggingConnInfo.connectivity).Altitude != 30) {
                            continue;
                        }
                        if(draggingConnInfo.IsHollowStudConnectingToBar && ((MatrixItem)sourceTestConnInfo.connectivity).Altitude == 30) {
                            continue;
                        }
                        if(draggingConnInfo.IsHollowStudConnectingToHole && ((MatrixItem)sourceTestConnInfo.connectivity).Altitude != 30) {
                            continue;
                        }
                        #endregion
                        testCaseItem = new ConnectivityTestCase();
                        testCaseItem.connInfoFrom = draggingConnInfo;
                        testCaseItem.connInfoTo = sourceTestConnInfo;
                        testCaseItem.ScreenDistance = offset.magnitude;
                        testCase.Add(testCaseItem);
                        relativeScreenMap.Add(sourceTestConnInfo, testCaseItem);
                    }
                }
            }
        }
        // Same ordering: distance first when two pairs differ by 15 or more, otherwise distance
        // plus half the target depth difference.
        testCase.Sort(delegate (ConnectivityTestCase x, ConnectivityTestCase y) {
            float res = x.ScreenDistance - y.ScreenDistance;
            if(res <= -15f) {
                return -1;
            }
            else if(res >= 15f) {
                return 1;
            }
            res += (x.connInfoTo.depth - y.connInfoTo.depth) / 2;
            if(res < 0) {
                return -1;
            }
            else if(res > 0) {
                return 1;
            }
            return 0;
        });
        #region TEST CONNECTIBLE
        ConnectivityTestCase testCaseTmpInfo;
        // The first successful pair wins and ends the loop.
        for(int i = 0; i < testCase.Count; i++) {
            testCaseTmpInfo = testCase[i];
            //only one at the moment;
            if(testCaseTmpInfo.connInfoFrom.connectivity.isConnectableWithRotation(testCaseTmpInfo.connInfoTo.connectivity)) {
                float depthDistance = testCaseTmpInfo.connInfoFrom.depth - testCaseTmpInfo.connInfoTo.depth;
                ConnectivityTestResult ret = testCaseTmpInfo.connInfoFrom.connectivity.getTransformMatrixForConnection(viewportCamera, depthDistance, m_draggingPartsTransformMap[testCaseTmpInfo.connInfoFrom.connectivity.ParentPart], testCaseTmpInfo.connInfoTo.connectivity);
                if(ret.IsSuccess) {
                    potentialTestResults.Add(ret);
                    break;
                }
            }
        }
        #endregion
        #endregion
        #region HANDLE THE SITUATION OF CONNECTING TO GROUND
        // The ground result is only a fallback.
        if(result != null && potentialTestResults.Count == 0) {
            potentialTestResults.Add(result);
        }
        #endregion
        #region CONVERT THE DELTA TRANSFORM TO THE CURRENT TRANSFORM
        // Results hold deltas on top of the test transform.
        foreach(ConnectivityTestResult info in potentialTestResults) {
            info.NewTransform = info.NewTransform * testTransform;
        }
        #endregion
        return potentialTestResults;
    }
    #endregion
    #region COLLIDER CHECK FUNCTION

    /// <summary>
    /// Reports whether a box collider, placed by the given part transform, overlaps anything on the
    /// Default layer. It first tests a sphere at the box center, then casts rays along the four
    /// space diagonals.
    /// </summary>
    private bool checkBox(ICollider boxCollider, Matrix4x4 partTransformMatrix) {
        Vector3 centerPointInLDU = partTransformMatrix.MultiplyPoint3x4(boxCollider.TransformMatrix.GetColumn(3));
        Vector3 corner_a, corner_b, size;
        size = boxCollider.Size;
        // sphere cast
        float radius = Mathf.Min(size.x, size.y, size.z);
        Collider[] overlaps = Physics.OverlapSphere(centerPointInLDU, radius, 1 << LayerMask.NameToLayer("Default"));
        if(overlaps != null && overlaps.Length != 0) {
            return true;
        }

        // Each corner_b is the opposite of its corner_a, so the four pairs span the four
        // diagonals, with Size used as the half-extent on each axis.
        Vector3[] corner_a_s = new Vector3[4];
        Vector3[] corner_b_s = new Vector3[4];
        corner_a_s[0] = new Vector3(-size.x, -size.y, -size.z);
        corner_a_s[1] = new Vector3(-size.x, -size.y, size.z);
        corner_a_s[2] = new Vector3(size.x, -size.y, -size.z);
        corner_a_s[3] = new Vector3(size.x, -size.y, size.z);

        corner_b_s[0] = new Vector3(size.x, size.y, size.z);
        corner_b_s[1] = new Vector3(size.x, size.y, -size.z);
        corner_b_s[2] = new Vector3(-size.x, size.y, size.z);
        corner_b_s[3] = new Vector3(-size.x, size.y, -size.z);

        for(int i = 0; i < 4; i++) {
            corner_a = corner_a_s[i];
            corner_b = corner_b_s[i];
            // Corners go from collider space to part space through the collider's own matrix, then
            // to world space through the part transform.
            corner_a = partTransformMatrix.MultiplyPoint3x4(boxCollider.TransformMatrix.MultiplyPoint3x4(corner_a));
            corner_b = partTransformMatrix.MultiplyPoint3x4(boxCollider.TransformMatrix.MultiplyPoint3x4(corner_b));

            // Each diagonal is cast from both ends, because a ray that starts inside a collider
            // does not report that collider.
            if(Physics.Raycast(corner_a, corner_b - corner_a, (corner_b - corner_a).magnitude, 1 << LayerMask.NameToLayer("Default"))) {
                return true;
            }
            if(Physics.Raycast(corner_b, corner_a - corner_b, (corner_a - corner_b).magnitude, 1 << LayerMask.NameToLayer("Default"))) {
                return true;
            }
        }
        return false;
    }
    #endregion
    public void terminate() {

    }
}
