using Unity.Collections;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A rule applied to one mass after each simulation step of a flexible part.
    /// </summary>
    public interface IConstraint
    {
        bool Active { get; set; }

        int TargetMassIndex { get; }

        void Apply(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer);
    }
}
