/*
 * Keeps one simulated mass on a line through a fixed starting point along a given direction. When
 * active, Apply keeps only the part of the mass's velocity and force that runs along the
 * direction, moves its position to the closest point on the line, and writes the changed struct
 * back into the buffer.
 */
using Studio.DataModel.Physics;
using Unity.Mathematics;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class AxisConstraint : IConstraint
    {
        private Vector3 _directionVector;
        private Vector3 _initialPosition;

        public bool Active { get; set; }

        public int TargetMassIndex { get; private set; }

        public AxisConstraint(int targetMassIndexIndex, Vector3 initialPosition, Vector3 directionVector)
        {
            Active = true;
            TargetMassIndex = targetMassIndexIndex;
            _directionVector = directionVector;
            _initialPosition = initialPosition;
        }

        public void Apply(IFlexiblePartManipulator manipulator, Unity.Collections.NativeArray<NativeFlexibleMass> buffer)
        {
            if (!Active) return;
            var mass = buffer[TargetMassIndex];
            mass.Vel = (float3)Vector3.Project(mass.Vel, _directionVector);
            mass.Force = (float3)Vector3.Project(mass.Force, _directionVector);
            mass.Pos = (float3)(_initialPosition + Vector3.Project((Vector3)mass.Pos - _initialPosition, _directionVector));
            // NativeArray elements are value types, so the mass is edited as a copy and only this
            // write-back stores the changes.
            buffer[TargetMassIndex] = mass;
        }
    }
}
