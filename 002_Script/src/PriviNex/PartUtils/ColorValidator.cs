/*
 * Finds parts of the active model whose color is not offered for their item in the brick meta
 * info, suggests the nearest offered color, and groups such parts by model file and source color
 * into PartManipulator entries. Scene signals and the sub-model editing event only mark parts
 * dirty or request a full rebuild. The work happens when a caller polls UpdateDataIfNecessary,
 * which rebuilds, retries pending meta info or re-evaluates dirty parts. Nothing is evaluated
 * until every involved part's meta info reports loaded, so IsReady stays false and the same step
 * is retried on later polls. GetIssuedList then returns the distinct manipulators, and
 * ToggleGroupedFlag splits or merges a group on request.
 */
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using Studio.DataModel.Info;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Zenject;

namespace PriviNex.PartUtils
{
    public class ColorValidator
    {
        private readonly SignalBus _signalBus;
        private readonly IBrickMetaInfoService _metaInfoManager;
        private LDrawModel _activeModel;
        private readonly HashSet<LDrawPart> _dirtyPartsSet = new();
        /// <summary>
        /// Group per model file name and source color code: parts sharing both share one
        /// PartManipulator while grouping for that pair is on.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, PartManipulator>> _issuedPartsGroupDic = new();
        /// <summary>
        /// Per model file name and color code, true once that group has been split; HasGroup treats
        /// a missing entry as grouped.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, bool>> _issuedPartsUnGroupFlagDic = new();
        /// <summary>
        /// Every flagged part points to the manipulator it currently belongs to; parts with
        /// acceptable colors have no entry.
        /// </summary>
        private readonly Dictionary<LDrawPart, PartManipulator> _partToIssueDic = new();
        /// <summary>
        /// Distinct manipulators taken from _partToIssueDic; null marks it for rebuilding on the
        /// next GetIssuedList call.
        /// </summary>
        private List<PartManipulator> _cachedIssueList;
        /// <summary>
        /// Parts collected by RebuildAll, including parts inside user-level sub-models; the initial
        /// evaluation runs over this list.
        /// </summary>
        private readonly List<LDrawPart> _allPartsList = new();
        /// <summary>
        /// Set by the file-loaded signal, by sub-model editing changes and by Clear; consumed by
        /// the next UpdateDataIfNecessary.
        /// </summary>
        private bool IsNeedRebuildAll;
        private readonly IProgress<BasicProgressData> _updateProgress;
        /// <summary>
        /// True only after meta info for every collected part was loaded and the parts were
        /// evaluated.
        /// </summary>
        public bool IsReady { get; private set; }
        private const string k_LoadingProgressMessage = "Loading Available Color Info...";
        private readonly IColorLibrary _colorLibrary;

        /// <summary>
        /// Subscribes to events right away through Init; CleanUp detaches them again.
        /// </summary>
        public ColorValidator(SignalBus signalBus, IBrickMetaInfoService metaInfoManager, IProgress<BasicProgressData> updateProgress, IColorLibrary colorLibrary)
        {
            _signalBus = signalBus;
            _metaInfoManager = metaInfoManager;
            _updateProgress = updateProgress;
            _colorLibrary = colorLibrary;
            Init();
        }

        /// <summary>
        /// Returns null while not ready and nothing is cached. Otherwise it builds a list holding
        /// each distinct manipulator once, because grouped parts share one manipulator and would
        /// repeat in the dictionary values. The order follows HashSet enumeration.
        /// </summary>
        public List<PartManipulator> GetIssuedList()
        {
            if (_cachedIssueList == null && IsReady)
            {
                var hashSet = new HashSet<PartManipulator>();
                foreach (var kv in _partToIssueDic)
                {
                    hashSet.Add(kv.Value);
                }

                _cachedIssueList = new List<PartManipulator>(hashSet);
            }

            return _cachedIssueList;
        }

        /// <summary>
        /// True unless the ungroup flag for the part's model file and color is set to true, so a
        /// pair that was never toggled counts as grouped.
        /// </summary>
        public bool HasGroup(LDrawPart part)
        {
            return !_issuedPartsUnGroupFlagDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var flagDic) ||
                   !flagDic.TryGetValue(part.ColorCode, out bool flag) ||
                   !flag;
        }

        /// <summary>
        /// Returns the current group manipulator for the part's model file and color, or null if
        /// there is none.
        /// </summary>
        private PartManipulator GetGroupItem(LDrawPart part)
        {
            if (_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var dict) &&
                dict.TryGetValue(part.ColorCode, out var item))
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// True when some flagged part with the same model object and source color belongs to a
        /// different manipulator, meaning there is something to merge with.
        /// </summary>
        public bool CheckGrouping(PartManipulator manipulator)
        {
            foreach (var kv in _partToIssueDic)
            {
                if (kv.Value != manipulator &&
                    kv.Key.Model == manipulator.FirstPart.Model &&
                    kv.Key.ColorCode == manipulator.SrcColor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flips grouping for the manipulator's model file and source color and returns whether
        /// that pair is grouped afterwards. A registered group with one part returns true
        /// unchanged. A larger group is split into single parts and flagged ungrouped (false).
        /// Otherwise separate manipulators of the same model and color are merged into this one
        /// (true), or false is returned if there are none.
        /// </summary>
        public bool ToggleGroupedFlag(PartManipulator manipulator)
        {
            if (_issuedPartsGroupDic.TryGetValue(manipulator.FirstPart.Model.OriginalFilenameIfExist, out var dict) &&
                dict.ContainsKey(manipulator.SrcColor))
            {
                // One part cannot be split, so the group stays and true is returned.
                if (manipulator._partList.Count == 1)
                {
                    return true;
                }

                _cachedIssueList = null;
                // The group entry is dropped first so later lookups by model and color no longer
                // find it.
                dict.Remove(manipulator.SrcColor);
                // Parts mapped to another manipulator are added to it; every other part, including
                // those mapped to this one, gets its own single-part manipulator carrying the same
                // suggestion.
                foreach (var item in manipulator._partList)
                {
                    if (_partToIssueDic.TryGetValue(item, out var dstItem) && dstItem != manipulator)
                    {
                        dstItem.Add(item);
                    }
                    else
                    {
                        _partToIssueDic[item] = new PartManipulator(item, manipulator.SuggestedColor);
                    }
                }

                if (!_issuedPartsUnGroupFlagDic.TryGetValue(manipulator.FirstPart.Model.OriginalFilenameIfExist,
                        out var unGroupFlagDic))
                {
                    unGroupFlagDic = new Dictionary<int, bool>();
                    _issuedPartsUnGroupFlagDic[manipulator.FirstPart.Model.OriginalFilenameIfExist] =
                        unGroupFlagDic;
                }

                // Recording the split makes HasGroup false, so _AddPart keeps new parts of this
                // model and color separate.
                unGroupFlagDic[manipulator.SrcColor] = true;
                return false;
            }

            // Asking to group with nothing to merge leaves the state unchanged and reports
            // ungrouped.
            if (!CheckGrouping(manipulator))
            {
                return false;
            }

            _cachedIssueList = null;
            // dict is null when no entry exists for this model file at all; it is non-null but
            // lacks the color when an earlier split removed the group.
            if (dict == null)
            {
                dict = new Dictionary<int, PartManipulator>();
                _issuedPartsGroupDic.Add(manipulator.FirstPart.Model.OriginalFilenameIfExist, dict);
            }

            dict[manipulator.SrcColor] = manipulator;
            // Iterates a snapshot because the loop reassigns entries of _partToIssueDic.
            var list = new List<PartManipulator>(_partToIssueDic.Values);
            foreach (var item in list)
            {
                if (manipulator.FirstPart.Model == item.FirstPart.Model &&
                    manipulator.SrcColor == item.SrcColor &&
                    manipulator != item)
                {
                    // Each other manipulator with the same model and source color is folded into
                    // this one, and its first part is repointed here.
                    manipulator.Merge(item);
                    _partToIssueDic[item.FirstPart] = manipulator;
                }
            }

            // Clears the split flag so HasGroup reports grouped again.
            _issuedPartsUnGroupFlagDic[manipulator.FirstPart.Model.OriginalFilenameIfExist]
                .Remove(manipulator.SrcColor);

            return true;
        }

        /// <summary>
        /// Clear resets all tables and sets IsReady to false; with no loaded file it stops there,
        /// leaving nothing to report.
        /// </summary>
        private void RebuildAll()
        {
            Clear();
            if (LoadedFileService.Instance.LoadedFile == null)
            {
                return;
            }

            // While a sub-model is being edited, only that sub-model is checked instead of the
            // file's active model.
            if (SubModelEditingManager.Instance.IsEditingPart)
            {
                _activeModel = SubModelEditingManager.Instance.EditingPart.Model;
            }
            else
            {
                _activeModel = LoadedFileService.Instance.LoadedFile.ActiveModel;
            }

            try
            {
                // Collects parts recursively through user-level sub-models, so parts inside
                // sub-models are evaluated too.
                _allPartsList.AddRange(_activeModel.RecursiveSubLDrawPartsInUserLevelSubModelList);
            }
            catch (Exception e)
            {
                // Any failure here, including a null model, is rethrown with this message and the
                // original as inner exception.
                throw new Exception("ActiveModel is Null", e);
            }

            LoadAllMetaInfoAndEvaluateParts();
        }

        /// <summary>
        /// Evaluates only once all meta info is loaded; otherwise IsReady stays false and
        /// UpdateDataIfNecessary calls this again on its next poll.
        /// </summary>
        private bool LoadAllMetaInfoAndEvaluateParts()
        {
            if (LoadMetaInfo(_allPartsList))
            {
                EvaluateParts(_allPartsList);
                IsReady = true;
            }

            return IsReady;
        }

        /// <summary>
        /// Only checks the loaded state; it does not request loading. Parts without an item number
        /// are not counted. Example: ten parts with item numbers, seven of them loaded, reports 10
        /// and 7 and returns false; a list with no item numbers returns true.
        /// </summary>
        private bool LoadMetaInfo(List<LDrawPart> partsList)
        {
            int count = 0;
            int curCount = 0;

            var tmpBool = true;
            foreach (var part in partsList)
            {
                if (part.Model?.PartInfo?.BLItemNo is not null)
                {
                    count++;
                    if (!_metaInfoManager.IsBrickMetaInfoLoaded(part.Model.PartInfo.BLItemNo))
                    {
                        tmpBool = false;
                    }
                    else
                    {
                        curCount++;
                    }
                }
            }

            _updateProgress?.Report(new BasicProgressData(count, curCount, k_LoadingProgressMessage));
            return tmpBool;
        }

        /// <summary>
        /// Builds the part-to-manipulator mapping. A part that is already mapped, as when the same
        /// part object comes up again in the list, is added to its manipulator once more instead of
        /// being re-evaluated.
        /// </summary>
        private void EvaluateParts(List<LDrawPart> partsList)
        {
            foreach (var part in partsList)
            {
                try
                {
                    if (_partToIssueDic.TryGetValue(part, out var item))
                    {
                        item.Add(part);
                    }
                    else
                    {
                        // A part whose model file and color already have a group joins it without
                        // its own Evaluate call.
                        var groupItem = GetGroupItem(part);
                        if (groupItem != null)
                        {
                            groupItem.Add(part);
                            _partToIssueDic.Add(part, groupItem);
                        }
                        else if (Evaluate(part, out int suggestedColorCode))
                        {
                            PartManipulator partManipulator = new PartManipulator(part, suggestedColorCode);
                            _partToIssueDic.Add(part, partManipulator);
                            // A newly flagged part opens a group for its model file and color; the
                            // Add below cannot collide because GetGroupItem just found none.
                            if (!_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist,
                                    out var itemDic))
                            {
                                itemDic = new Dictionary<int, PartManipulator>();
                                _issuedPartsGroupDic.Add(part.Model.OriginalFilenameIfExist, itemDic);
                            }

                            itemDic.Add(part.ColorCode, partManipulator);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception for any part aborts the loop and is rethrown naming that part's
                    // model and name.
                    throw new Exception($"Part.Model is Null: {part.Model}, {part.PartName}", e);
                }
            }
        }

        /// <summary>
        /// Records a flagged part. With an existing manipulator the part is simply added. Otherwise
        /// it joins or starts the group for its model file and color, unless that pair was split,
        /// in which case it gets its own manipulator.
        /// </summary>
        private void _AddPart(LDrawPart part, int suggestedColor, PartManipulator item = null)
        {
            if (item == null)
            {
                if (HasGroup(part))
                {
                    if (!_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var dict))
                    {
                        dict = new Dictionary<int, PartManipulator>();
                        _issuedPartsGroupDic.Add(part.Model.OriginalFilenameIfExist, dict);
                    }

                    if (!dict.TryGetValue(part.ColorCode, out item))
                    {
                        item = new PartManipulator(part, suggestedColor);
                        dict.Add(part.ColorCode, item);
                    }
                    else
                    {
                        item.Add(part);
                    }
                }
                else
                {
                    item = new PartManipulator(part, suggestedColor);
                }
            }
            else
            {
                item.Add(part);
            }

            _partToIssueDic[part] = item;
        }

        /// <summary>
        /// Unmaps a part and removes the group entry for its model file and color once that group's
        /// Count reaches zero; parts that are not mapped are ignored.
        /// </summary>
        private void _RemovePart(LDrawPart part)
        {
            if (_partToIssueDic.TryGetValue(part, out var item))
            {
                item.Remove(part);
                _partToIssueDic.Remove(part);
                if (_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var dict) &&
                    dict.TryGetValue(part.ColorCode, out var issue) && issue.Count <= 0)
                {
                    dict.Remove(part.ColorCode);
                }
            }
        }

        /// <summary>
        /// Only flagged parts are re-added; a part that now has an acceptable color stays unmapped
        /// after _RemovePart.
        /// </summary>
        private void UpdatePartInDirty(LDrawPart part)
        {
            if (Evaluate(part, out int suggestedColorCode))
            {
                _partToIssueDic.TryGetValue(part, out PartManipulator item);
                _AddPart(part, suggestedColorCode, item);
            }
        }

        /// <summary>
        /// Runs in phases: expand dirty parts up to parts placed directly in the active model, stop
        /// if any meta info is still missing, unmap all affected parts, then re-evaluate those
        /// still present in the active model.
        /// </summary>
        private void UpdatePartsInDirty()
        {
            // Snapshots the set into a queue and empties it; the loop refills the set with the
            // expanded parts.
            Queue<LDrawPart> queue = new Queue<LDrawPart>(_dirtyPartsSet);
            _dirtyPartsSet.Clear();
            while (queue.Count != 0)
            {
                var part = queue.Dequeue();
                // it is dirty, if the mode is changed, maybe it is modified in other sub-model,
                // so find the parent model, put in the queue, re-evaluate, relation!!! grandparent model
                if (part.ParentStep != null && part.ParentStep.ParentModel != _activeModel)
                {
                    // A part inside another model marks every part subscribed for that model, so
                    // the change climbs one level per pass until it reaches parts in the active
                    // model.
                    foreach (var p in part.ParentStep.ParentModel.SubscribedPartsSetForSubModel)
                    {
                        queue.Enqueue(p);
                    }
                }
                else if (part.Model?.IsUserLevelSubModel ?? false)
                {
                    // An instance of a user-level sub-model marks every part subscribed for that
                    // sub-model, not just this one.
                    foreach (var p in part.Model.SubscribedPartsSetForSubModel)
                    {
                        _dirtyPartsSet.Add(p);
                    }
                }
                else
                {
                    _dirtyPartsSet.Add(part);
                }
            }

            // Nothing is changed unless all meta info is loaded; the expanded dirty set is kept,
            // so the next poll retries.
            bool isAllMetaLoaded = true;
            foreach (var part in _dirtyPartsSet)
            {
                if (part.Model?.IsUserLevelSubModel ?? false)
                {
                    var list = part.Model.RecursiveSubLDrawPartsInUserLevelSubModelList;
                    // For a sub-model instance, all parts inside it are checked, and each call
                    // reports its own progress.
                    if (!LoadMetaInfo(list))
                    {
                        isAllMetaLoaded = false;
                    }
                }
                else if (part.Model?.PartInfo is not null &&
                         !_metaInfoManager.IsBrickMetaInfoLoaded(part.Model.PartInfo.BLItemNo))
                {
                    isAllMetaLoaded = false;
                }
            }

            if (!isAllMetaLoaded)
            {
                return;
            }

            // Removal runs for all dirty parts first, so re-adding below starts from empty
            // mappings; the set form visits each inner part once.
            foreach (var part in _dirtyPartsSet)
            {
                if (part.Model?.IsUserLevelSubModel ?? false)
                {
                    foreach (var p in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                    {
                        _RemovePart(p);
                    }
                }
                else
                {
                    _RemovePart(part);
                }
            }

            foreach (var part in _dirtyPartsSet)
            {
                // Removed parts and parts not placed in the active model are only unmapped, never
                // re-added.
                if (part.ParentStep?.ParentModel == _activeModel && !part.IsRemoved)
                {
                    if (part.Model?.IsUserLevelSubModel ?? false)
                    {
                        // The list form can repeat a part, and UpdatePartInDirty adds a repeat to
                        // its manipulator again.
                        foreach (var p in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelList)
                        {
                            UpdatePartInDirty(p);
                        }
                    }
                    else
                    {
                        UpdatePartInDirty(part);
                    }
                }
            }

            // Everything pending has been handled, so the set is emptied.
            _dirtyPartsSet.Clear();
        }

        /// <summary>
        /// Returns true when the issue list may have changed or has not been built yet, false when
        /// there is nothing new. Checks in order: a pending full rebuild, meta info still loading,
        /// dirty parts, then a ready state with no cached list.
        /// </summary>
        public bool UpdateDataIfNecessary()
        {
            if (IsNeedRebuildAll)
            {
                _cachedIssueList = null;
                RebuildAll();
                // Cleared even when the rebuild is not ready yet; later polls take the !IsReady
                // branch and reuse the collected parts.
                IsNeedRebuildAll = false;
                return IsReady;
            }

            if (!IsReady)
            {
                // Dirty parts gathered meanwhile wait in the set until the data is ready.
                return LoadAllMetaInfoAndEvaluateParts();
            }

            if (_dirtyPartsSet.Count != 0)
            {
                _cachedIssueList = null;
                UpdatePartsInDirty();
                // Reports true even when UpdatePartsInDirty stopped early because meta info was
                // missing.
                return true;
            }

            if (IsReady && _cachedIssueList == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Logs each mapped part with its manipulator's Count.
        /// </summary>
        private void LogIssuedPartList()
        {
            Debug.Log($"_partToIssueDic: {_partToIssueDic.Count}");
            foreach (var part in _partToIssueDic)
            {
                Debug.Log($"{part.Key.PartName}_{part.Key.GetHashCode()}: {part.Value.Count}");
            }
        }

        /////////Events/////////
        private void HandleNeedRebuildAll()
        {
            IsNeedRebuildAll = true;
        }

        /// <summary>
        /// Added, removed and recolored primitives, and parts whose model changed, all arrive here;
        /// only LDrawPart items are marked dirty.
        /// </summary>
        private void HandlePrimitivesChangedSignal<T>(ItemsChangedBaseSignal<T> signal) where T : LDrawPrimitive
        {
            foreach (var primitive in signal.Items)
            {
                HandleUpdatedPart(primitive);
            }
        }

        private void HandleUpdatedPart(LDrawPrimitive primitive)
        {
            if (primitive is not LDrawPart part)
            {
                return;
            }

            _dirtyPartsSet.Add(part);
        }

        public void Init()
        {
            InitEventHandler();
        }

        /// <summary>
        /// The model-modified event and the signals mark parts dirty; sub-model editing changes and
        /// a full file load request a full rebuild.
        /// </summary>
        private void InitEventHandler()
        {
            LDrawPart.onModelModified_s += HandleUpdatedPart;
            SubModelEditingManager.Instance.onEditingSubModelChanged += HandleNeedRebuildAll;
            _signalBus?.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus?.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus?.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus?.Subscribe<PartsModelChangedSignal>(HandlePrimitivesChangedSignal<LDrawPart>);
            _signalBus?.Subscribe<global::Studio.Application.Signals.FileState.FileFullyLoadedSignal>(HandleNeedRebuildAll);
        }

        /// <summary>
        /// Unsubscribes everything Init subscribed, using TryUnsubscribe so a missing subscription
        /// does not throw.
        /// </summary>
        public void CleanUp()
        {
            Clear();
            LDrawPart.onModelModified_s -= HandleUpdatedPart;
            SubModelEditingManager.Instance.onEditingSubModelChanged -= HandleNeedRebuildAll;
            _signalBus?.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus?.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus?.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus?.TryUnsubscribe<PartsModelChangedSignal>(HandlePrimitivesChangedSignal<LDrawPart>);
            _signalBus?.TryUnsubscribe<global::Studio.Application.Signals.FileState.FileFullyLoadedSignal>(HandleNeedRebuildAll);
        }

        /// <summary>
        /// Drops all results and requests a full rebuild on the next poll.
        /// </summary>
        public void Clear()
        {
            IsReady = false;
            IsNeedRebuildAll = true;
            _dirtyPartsSet.Clear();
            _partToIssueDic.Clear();
            _issuedPartsGroupDic.Clear();
            _issuedPartsUnGroupFlagDic.Clear();
            _allPartsList.Clear();
        }

        /// <summary>
        /// Passes only the manipulator's first part and its suggested color to changeBrickColor.
        /// </summary>
        public void ApplySuggested(PartManipulator partManipulator)
        {
            BLStudioWrapper.Instance.changeBrickColor(partManipulator.FirstPart, partManipulator.SuggestedColor);
        }

        /// <summary>
        /// Makes the same call for each manipulator in list order.
        /// </summary>
        public void ApplySuggested(List<PartManipulator> partManipulators)
        {
            foreach (var partManipulator in partManipulators)
            {
                BLStudioWrapper.Instance.changeBrickColor(partManipulator.FirstPart, partManipulator.SuggestedColor);
            }
        }

        /// <summary>
        /// Returns true when the part's color needs attention and sets suggestedColorCode. Returns
        /// false, with the part's own color, when there is no model or part info, no meta info, or
        /// the color is offered.
        /// </summary>
        public bool Evaluate(LDrawPart part, out int suggestedColorCode)
        {
            // Every early return keeps the part's own color as the suggestion.
            suggestedColorCode = part.ColorCode;
            if (part.Model == null || part.Model.PartInfo == null)
            {
                return false;
            }

            BrickMetaInfo matchedPart = _metaInfoManager.GetMetaInfo(part.Model.PartInfo.BLItemNo);
            if (matchedPart == null)
            {
                return false;
            }

            BrickColorInfo[] availableColors = matchedPart.AvailableColors;
            // Missing color data counts as an issue, with the part's own color suggested.
            if (availableColors == null)
            {
                Debug.Log("--ALERT: no valid colors for model [" + part.PartName + "]");
                return true;
            }

            var partStudioColor = _colorLibrary.GetStudioColorForLDrawCode(part.ColorCode);
            var colorCodes = new List<int>();
            var sameFamilyColorCodes = new List<int>();
            foreach (var colorInfo in availableColors)
            {
                // Entries with ColorId 0 are skipped and go into neither list.
                if (colorInfo.ColorId == 0)
                {
                    continue;
                }

                int ldrawColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(colorInfo.ColorId);
                var _studioColor = _colorLibrary.GetStudioColorForLDrawCode(ldrawColorCode);
                colorCodes.Add(ldrawColorCode);
                // Same family means the same CategoryName as the part's current color.
                if (_studioColor.CategoryName == partStudioColor.CategoryName)
                {
                    sameFamilyColorCodes.Add(ldrawColorCode);
                }
            }

            // An empty array is flagged like a missing one and also keeps the part's own color.
            if (availableColors.Length == 0)
            {
                Debug.Log("--ALERT: no valid colors for model [" + part.PartName + "]");
                return true;
            }

            // The color is offered for this item, so there is nothing to flag.
            if (colorCodes.Contains(part.ColorCode))
            {
                return false;
            }

            Color partColor = _colorLibrary.GetColorForLDrawCode(part.ColorCode);

            // The nearest CIE match is searched among same-family colors if any exist, else among
            // all offered colors. For example, with five offered colors of which two share the
            // part's category, only those two are candidates.
            bool hasFamilyColor = sameFamilyColorCodes.Count > 0;
            suggestedColorCode = _colorLibrary.GetSimilarColorCodeForColor_CIE(partColor, false,
                hasFamilyColor ? sameFamilyColorCodes : colorCodes);
            return true;
        }
    }
}
