using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// One point mass of a flexible part's model; a fixed mass is moved only by its constraint.
    /// </summary>
    public class Mass
    {
        public Mass(float mass, Vector3 pos, bool isFixed)
        {
            Value = mass;
            Pos = pos;
            IsFixed = isFixed;
        }

        public float Value { get; }

        public Vector3 Pos { get; set; }

        public Vector3 Vel { get; set; }

        public bool IsFixed { get; }
    }
}
