using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// An axle or axle hole; two cross-shaped ones lock together, any other pair can turn.
    /// </summary>
    public class Axle : Connectivity
    {
        public Axle(Matrix4x4 transformMatrix, bool isCrossType)
            : base(PhysicalT.Axle, transformMatrix)
        {
            IsCrossType = isCrossType;
        }

        public bool IsCrossType { get; }

        protected override Connectivity Copy()
        {
            return new Axle(TransformMatrix, IsCrossType) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart };
        }
    }
}
