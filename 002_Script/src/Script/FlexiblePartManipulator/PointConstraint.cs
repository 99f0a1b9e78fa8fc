using Studio.DataModel.Physics;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Pins an end mass to a point given in an end part's frame (the part's local position plus its
    /// rotated offset), so the chain follows that part when it moves.
    /// </summary>
    public class PointConstraint : IConstraint
    {
        private readonly Transform _anchor;
        private readonly Vector3 _offset;

        public PointConstraint(int targetMassIndex, int endIndex, Transform anchor, Vector3 offset)
        {
            Active = true;
            TargetMassIndex = targetMassIndex;
            EndIndex = endIndex;
            _anchor = anchor;
            _offset = offset;
        }

        public bool Active { get; set; }

        public int TargetMassIndex { get; }

        /// <summary>
        /// The end of the chain this constraint holds: 0 for the head, the last mass index for the tail.
        /// </summary>
        public int EndIndex { get; }

        public void Apply(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer)
        {
            if (!Active) return;
            var mass = buffer[TargetMassIndex];
            mass.Pos = (float3)(_anchor.localPosition + _anchor.localRotation * _offset);
            mass.Vel = default;
            mass.Force = default;
            buffer[TargetMassIndex] = mass;
        }
    }
}
