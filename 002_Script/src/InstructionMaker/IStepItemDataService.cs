/*
 * Declares the contract for a service built around a list of serialized LDraw steps. It has
 * rebuild entry points, one of which takes an explicit file and an optional step list, plus a
 * lookup from a serialized step to its item data, model-to-steps serialization, camera-info
 * propagation and callout-root add and remove, with one instance exposed statically.
 */
namespace InstructionMaker{
using System.Collections.Generic;
using UnityEngine;

    public interface IStepItemDataService
    {
        List<Ins_SerializedLDrawStep> SerializedStepList { get; }

        void RebuildOnModelOpen();

        void RebuildOnModelOpen(LDrawFile targetFile);

        void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> serializedSteps = null);

        Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serialStep);
        
        List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model, List<LDrawPart> accessPath = null, LDrawPart parentPart = null);

        void PropagateUpdateCameraControlInfo(Ins_SerializedLDrawStep serializedStep);

        void AddCalloutRoot(Ins_SerializedLDrawStep serializedStep);

        void RemoveCalloutRoot(Ins_SerializedLDrawStep serializedStep);

        public static IStepItemDataService Instance { get; protected set; }
    }
}
