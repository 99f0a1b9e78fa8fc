/*
 * Builds and indexes the serialized step sequence of the loaded model, then binds the instruction
 * step data to those steps. Each FileFullyLoadedSignal, subscribed in Initialize and unsubscribed
 * in Dispose, triggers a rebuild from the loaded file. SerializeSteps2 flattens the main model
 * into one list, putting the steps of a user-level submodel before the step that places it.
 * Rebuild then groups the serialized steps by LDrawStep and walks the instruction pages, giving
 * each step slot and its callout steps a serialized step, a step number and refreshed buffer
 * exchanges. GetStepItemData later finds or creates step data by step and access path, and uses
 * the callout roots collected in Rebuild to flag steps that sit inside a callout.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

namespace InstructionMaker
{
    public class StepItemDataService : IStepItemDataService, IInitializable, IDisposable
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly SignalBus _signalBus;

        /// <summary>
        /// Several serialized steps can share one LDrawStep, for example a submodel placed in two
        /// steps, each reached through its own access path. So each key holds a list.
        /// </summary>
        private readonly Dictionary<LDrawStep, List<Ins_SerializedLDrawStep>> _ldrawStepToSerializedStepListDic;
        /// <summary>
        /// Step data per LDrawStep, filled by Rebuild and on demand by GetStepItemData.
        /// </summary>
        private readonly Dictionary<LDrawStep, List<Ins_StepItemData>> _ldrawStepToStepItemDataListDic;

        public List<Ins_SerializedLDrawStep> SerializedStepList { get; private set; }

        /// <summary>
        /// Root steps of callouts. A step whose access path contains a root's path counts as inside
        /// a callout. Clear leaves this set alone; Rebuild and RebuildOnModelOpen reset it.
        /// </summary>
        private readonly HashSet<Ins_SerializedLDrawStep> _calloutRoots;

        public StepItemDataService(ILoadedFileService loadedFileService, SignalBus signalBus)
        {
            _ldrawStepToStepItemDataListDic = new Dictionary<LDrawStep, List<Ins_StepItemData>>();
            _ldrawStepToSerializedStepListDic = new Dictionary<LDrawStep, List<Ins_SerializedLDrawStep>>();
            SerializedStepList = new List<Ins_SerializedLDrawStep>();
            _calloutRoots = new HashSet<Ins_SerializedLDrawStep>();
            _loadedFileService = loadedFileService;
            _signalBus = signalBus;
            // Publishes this instance through a static property so code without injection can
            // reach it. The most recently constructed instance replaces any earlier one.
            IStepItemDataService.Instance = this;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<FileFullyLoadedSignal>(RebuildOnModelOpen);
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<FileFullyLoadedSignal>(RebuildOnModelOpen);
        }

        /// <summary>
        /// Does not touch _calloutRoots; callers clear that set themselves.
        /// </summary>
        private void Clear()
        {
            _ldrawStepToSerializedStepListDic.Clear();
            _ldrawStepToStepItemDataListDic.Clear();
            SerializedStepList.Clear();
        }

        public void RebuildOnModelOpen()
        {
            RebuildOnModelOpen(_loadedFileService.LoadedFile);
        }

        public void RebuildOnModelOpen(LDrawFile targetFile)
        {
            _calloutRoots.Clear();
            Rebuild(targetFile);
        }

        /// <summary>
        /// A caller may pass steps that are already serialized instead of serializing the first
        /// submodel. For a null file, every table is emptied and SerializedStepList stays as the
        /// emptied list.
        /// </summary>
        public void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> serializedSteps = null)
        {
            // Serializes before the tables are cleared, so unchanged steps are reused from them.
            // Assumes SubModels has at least one entry; an empty list throws here.
            var newSerializedSteps = ldrawFile == null ? null : serializedSteps ?? SerializeSteps2(ldrawFile, ldrawFile.SubModels[0]);
            Clear();
            _calloutRoots.Clear();

            if (ldrawFile == null)
            {
                return;
            }

            // Swaps in the new list object; Clear has just emptied the previous one.
            SerializedStepList = newSerializedSteps;
            foreach (var serializedStep in SerializedStepList)
            {
                if (!_ldrawStepToSerializedStepListDic.TryGetValue(serializedStep.LDrawStep, out var steps))
                {
                    steps = new List<Ins_SerializedLDrawStep>();
                    _ldrawStepToSerializedStepListDic.Add(serializedStep.LDrawStep, steps);
                }

                steps.Add(serializedStep);
            }

            var insData = ldrawFile.InsData;
            if (insData == null)
            {
                return;
            }

            // newIndex hands out serialized steps, in order, to step data that has no index.
            // globalStepNumber counts step slots across all pages, and a slot's main step and its
            // callout steps share that number.
            var newIndex = 0;
            var globalStepNumber = 0;

            foreach (var pageItemData in insData.PageDataList)
            {
                foreach (var slotItemData in pageItemData.SlotDataList)
                {
                    if (!slotItemData.IsForStep)
                    {
                        continue;
                    }

                    var stepItemData = slotItemData.StepItemData;
                    // Callout steps come before the slot's own step, so with default indices they
                    // take the earlier serialized steps. For example, a slot with two callout
                    // steps and newIndex 5 gives the callouts 5 and 6 and the main step 7.
                    var allStepItemDatas = new List<Ins_StepItemData>();
                    if (stepItemData.HasCalloutSteps())
                    {
                        foreach (var calloutItemData in stepItemData.GetCallouts())
                        {
                            allStepItemDatas.AddRange(calloutItemData.GetCalloutSteps());
                        }
                    }

                    allStepItemDatas.Add(stepItemData);

                    foreach (var itemData in allStepItemDatas)
                    {
                        #region  settingStep

                        // With no step bound, a negative index takes the next step in order, an
                        // in-range index is looked up, and an out-of-range index leaves the step
                        // null. With a step bound, it is rebound from the index when the index is
                        // in range, otherwise cleared. Data left null is skipped below and gets no
                        // step number or table entry.
                        if (itemData.SerializedStep == null)
                        {
                            if (itemData.SerializedStepIndex < 0) // 처음에 명시적으로 설정하지 않은 경우 이경우가 기본
                            {
                                // Assumes there are at least as many serialized steps as step data
                                // without an index; otherwise the list indexer throws.
                                itemData.SerializedStep = SerializedStepList[newIndex++];
                            }
                            else if (itemData.SerializedStepIndex < SerializedStepList.Count) // 세션 이어받는 경우 이경우가 기본
                            {
                                itemData.SerializedStep = SerializedStepList[itemData.SerializedStepIndex];
                            }
                        }
                        else if (SerializedStepList.Count > itemData.SerializedStepIndex) // 횟수 설정되어 있으면서 인덱스 변경 시
                        {
                            itemData.SerializedStep = SerializedStepList[itemData.SerializedStepIndex];
                        }
                        else
                        {
                            itemData.SerializedStep = null;
                        }

                        #endregion

                        if (itemData.SerializedStep == null)
                        {
                            continue;
                        }

                        if (!_ldrawStepToStepItemDataListDic.TryGetValue(itemData.SerializedStep.LDrawStep, out var items))
                        {
                            items = new List<Ins_StepItemData>();
                            _ldrawStepToStepItemDataListDic.Add(itemData.SerializedStep.LDrawStep, items);
                        }

                        items.Add(itemData);
                        // Callout steps get the same number as their slot's main step, because the
                        // counter only moves on once per slot.
                        itemData.StepNumber = globalStepNumber;

                        // Rebuilds the buffer exchanges against the parts of the newly bound step.
                        // Cached data is cleared, GetBufferExchange runs for each part of the
                        // step, and then entries whose CachedTargetPart is null are removed. Every
                        // entry, kept or removed, has its parent set to this step data.
                        if (itemData.m_BufferExchanges.Count > 0)
                        {
                            itemData.ClearCachedBufferExchangeData();

                            foreach (var item in itemData.SerializedStep.LDrawStep.SubPrimitives)
                            {
                                if (item is LDrawPart part)
                                {
                                    itemData.GetBufferExchange(part);
                                }
                            }

                            itemData.m_BufferExchanges.RemoveAll(obj =>
                            {
                                obj.CachedParentStepItemData = itemData;
                                return obj.CachedTargetPart == null;
                            });
                        }
                    }

                    // These roots feed IsStepInCallout in GetStepItemData; AddCalloutRoot ignores
                    // a null root.
                    if (stepItemData.HasCalloutSteps())
                    {
                        foreach (var callout in stepItemData.GetCallouts())
                        {
                            AddCalloutRoot(callout.RootSerializedLDrawStep);
                        }
                    }

                    globalStepNumber++;
                }
            }
        }

        /// <summary>
        /// Returns the step data whose bound step has the same access path, creating and
        /// registering new data when none exists, so repeated calls for one serialized step return
        /// the same object. IsStepInCallOut is recomputed from the current callout roots on every
        /// call.
        /// </summary>
        public Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serialStep)
        {
            var step = serialStep.LDrawStep;
            bool isStepInCallOut = IsStepInCallout(serialStep.AccessPath);
            if (!_ldrawStepToStepItemDataListDic.TryGetValue(step, out var items))
            {
                items = new List<Ins_StepItemData>();
                _ldrawStepToStepItemDataListDic.Add(step, items);

                var itemData = new Ins_StepItemData(_loadedFileService.LoadedFile.InsData);
                itemData.SerializedStep = serialStep;
                itemData.IsStepInCallOut = isStepInCallOut;
                items.Add(itemData);
                return itemData;
            }

            foreach (var item in items)
            {
                if (item.SerializedStep.IsAccessPathSame(serialStep))
                {
                    item.IsStepInCallOut = isStepInCallOut;
                    return item;
                }
            }

            var itemData2 = new Ins_StepItemData
            {
                ParentInsData = _loadedFileService.LoadedFile.InsData,
                SerializedStep = serialStep,
                IsStepInCallOut = isStepInCallOut,
            };
            items.Add(itemData2);
            return items[^1];
        }

        /// <summary>
        /// Finds a serialized step from the previous rebuild with the same step and access path, so
        /// SerializeSteps2 can reuse it. Returns null when there is none or when step is null.
        /// </summary>
        private Ins_SerializedLDrawStep GetSerializedStep(LDrawStep step,
            List<LDrawPart> accessPath)
        {
            if (step == null)
            {
                return null;
            }

            if (_ldrawStepToSerializedStepListDic.TryGetValue(step, out var steps))
            {
                foreach (var serializedStep in steps)
                {
                    if (serializedStep.IsAccessPathSame(accessPath))
                    {
                        return serializedStep;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Flattens a model's steps recursively. For each step, the user-level submodels placed in
        /// it are serialized first, depth first, then the step itself. At the end, indices are
        /// renumbered 0 to n-1 within the returned list, so the caller's renumbering overwrites the
        /// indices set in nested calls, and the top-level call leaves global indices.
        /// </summary>
        public List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model,
            List<LDrawPart> accessPath = null, LDrawPart parentPart = null)
        {
            if (model == null)
            {
                return null;
            }

            var serializedSteps = new List<Ins_SerializedLDrawStep>();

            // Only steps below the main model get an access path. The path is copied and the
            // placing part is appended, so main-model steps have a null path, and a submodel
            // placed by part P inside a submodel placed by part Q gets the path [Q, P].
            if (ldrawFile != null && model != ldrawFile.SubModels[0])
            {
                var tmp = new List<LDrawPart>();

                if (accessPath != null)
                {
                    tmp.AddRange(accessPath);
                }

                tmp.Add(parentPart);
                accessPath = tmp;
            }

            // Records, per step, which submodels are already serialized. A second placement of the
            // same submodel in that step is not expanded again; it raises the preview multiplier
            // instead. For example, three copies in one step give one expansion with multiplier 3.
            Dictionary<LDrawModel, Ins_SerializedLDrawStep> subModelSerializedLDrawStepDic
                = new Dictionary<LDrawModel, Ins_SerializedLDrawStep>();
            foreach (var step in model.Steps)
            {
                subModelSerializedLDrawStepDic.Clear();
                foreach (var subPrimitive in step.SubPrimitives)
                {
                    if (subPrimitive is LDrawPart part)
                    {
                        if (part.Model is { IsUserLevelSubModel: true })
                        {
                            if (!subModelSerializedLDrawStepDic.TryGetValue(part.Model,
                                out var preExistingSubModelSerializedStep))
                            {
                                var c = SerializeSteps2(ldrawFile, part.Model, accessPath, part);
                                serializedSteps.AddRange(c);
                                if (c.Count > 0)
                                {
                                    for (var i = 0; i < c.Count; i++)
                                    {
                                        // Nested submodel steps come first in c, so this picks the
                                        // first step that belongs directly to the placed submodel
                                        // as its preview step.
                                        if (c[i].LDrawStep.ParentModel == part.Model)
                                        {
                                            c[i].IsForSubModelPreview = true;
                                            c[i].SubModelPreviewMultiplier = 1;
                                            subModelSerializedLDrawStepDic.Add(part.Model, c[i]);
                                            break;
                                        }
                                    }
                                }
                                else //Empty steps
                                {
                                    // A null entry keeps an empty submodel from being serialized
                                    // again in this step and makes later copies skip the
                                    // multiplier.
                                    subModelSerializedLDrawStepDic.Add(part.Model, null);
                                }
                            }
                            else
                            {
                                if (preExistingSubModelSerializedStep != null)
                                {
                                    preExistingSubModelSerializedStep.SubModelPreviewMultiplier++;
                                }
                            }
                        }
                    }
                }

                // Reuses the object from the previous rebuild when the step and access path match,
                // so its state carries over; only unmatched steps get a new object.
                var newStep = GetSerializedStep(step, accessPath);
                if (newStep == null)
                {
                    newStep = new Ins_SerializedLDrawStep(step, accessPath);
                }

                serializedSteps.Add(newStep);
            }

            for (var i = 0; i < serializedSteps.Count; i++)
            {
                serializedSteps[i].Index = i;
            }

            return serializedSteps;
        }

        /// <summary>
        /// Walks forward from the step after the given one. For each step that uses the default
        /// camera info, it clears DefaultCameraControlInfo and sends a change notice, and it stops
        /// at the first step that does not. For example, from index 3 with steps 4 and 5 on the
        /// default and step 6 custom, only 4 and 5 are reset. It may create step data through
        /// GetStepItemData.
        /// </summary>
        public void PropagateUpdateCameraControlInfo(Ins_SerializedLDrawStep serializedStep)
        {
            for (var i = serializedStep.Index + 1; i < SerializedStepList.Count; i++)
            {
                var stepItemData = GetStepItemData(SerializedStepList[i]);
                if (!stepItemData.IsUseDefaultCameraControlInfo())
                {
                    break;
                }

                stepItemData.DefaultCameraControlInfo = null;
                stepItemData.NotifyStepDataChanged();
            }
        }


        /// <summary>
        /// True as soon as any root's access path is contained in the given path, tested with
        /// Ins_SerializedLDrawStep.IsAccessPathContain.
        /// </summary>
        private bool IsStepInCallout(List<LDrawPart> accessPath)
        {
            foreach (var root in _calloutRoots)
            {
                if (Ins_SerializedLDrawStep.IsAccessPathContain(accessPath, root.AccessPath))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores null; the set absorbs duplicates.
        /// </summary>
        public void AddCalloutRoot(Ins_SerializedLDrawStep serializedStep)
        {
            if (serializedStep == null)
            {
                return;
            }

            _calloutRoots.Add(serializedStep);
        }

        public void RemoveCalloutRoot(Ins_SerializedLDrawStep serializedStep)
        {
            _calloutRoots.Remove(serializedStep);
        }
    }
}
