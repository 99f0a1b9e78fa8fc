using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// One mass of a flexible part's mass-spring model as the simulation step holds it.
    /// </summary>
    public struct NativeFlexibleMass
    {
        public float3 Pos;

        public float3 Vel;

        public float3 Force;
    }
}
