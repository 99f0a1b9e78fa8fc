/*
 * Immutable record of what the pointer hit, with its world hit position. One constructor sets only
 * the selectable and the other only the brick fields, so for either one the remaining properties
 * stay null. The brick form may name the brick found within a submodel or a flexible brick, and a
 * missing hit position defaults to the zero vector.
 */
using UnityEngine;

namespace Script.Supports
{
    public struct PointingBrickInfo
    {
        public LDrawPart PointingBrick { get; }
        public LDrawPart PointingBrickInSubModel { get; }
        public LDrawPart PointingBrickInFlexibleBrick { get; }
        public ISelectable PointingSelectable { get; }
        public Vector3 HitPosInWorld { get; }

        public PointingBrickInfo(ISelectable pointingSelectable, Vector3 hitPosInWorld = default)
        {
            PointingBrick = null;
            PointingBrickInSubModel = null;
            PointingBrickInFlexibleBrick = null;

            PointingSelectable = pointingSelectable;
            HitPosInWorld = hitPosInWorld;
        }

        public PointingBrickInfo(LDrawPart pointingBrick, LDrawPart pointingBrickInSubModel = null,
            LDrawPart pointingBrickInFlexibleBrick = null, Vector3 hitPosInWorld = default)
        {
            PointingBrick = pointingBrick;
            PointingBrickInSubModel = pointingBrickInSubModel;
            PointingBrickInFlexibleBrick = pointingBrickInFlexibleBrick;
            PointingSelectable = null;

            HitPosInWorld = hitPosInWorld;
        }
    }
}
