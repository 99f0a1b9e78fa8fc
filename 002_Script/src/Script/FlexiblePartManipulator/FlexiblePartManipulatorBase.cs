/*
 * Bends a flexible part between two end parts using masses joined by springs. InitializeAsync
 * records the part, clears the old end transforms, has the subclass find the head and tail and
 * then configure masses, springs, constraints and the mesher. Once a mesher exists, each Update
 * runs Simulate, then the subclass's UpdateMassesPosition, then rebuilds the mesh. Simulate works
 * on a temporary native copy of the masses and writes position and velocity back only after all
 * passes.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.DataModel.Physics;
using Unity.Collections;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Sits on a flexible part's object (chain, hose): the links between two end parts become masses
    /// joined by springs, the ends are pinned to the end parts, and each frame the masses are
    /// relaxed and the links placed along them again.
    /// </summary>
    public abstract class FlexiblePartManipulatorBase : MonoBehaviour, IFlexiblePartManipulator
    {
        /// <summary>
        /// Number of correction passes per frame. More passes hold spring lengths closer, at more
        /// cost.
        /// </summary>
        private const int k_Iterations = 20;

        protected Transform _headPartTransform;
        protected Transform _tailPartTransform;
        protected Vector3 _headPositionOffset;
        protected Vector3 _tailPositionOffset;
        protected float _springConstant;
        /// <summary>
        /// Enters the stiffness factor k / (k + 2 * _mass) in Simulate. With the default 1 and a
        /// spring constant of 2, a spring corrects half its length error per pass.
        /// </summary>
        protected float _mass = 1f;
        protected readonly List<Mass> _masses = new List<Mass>();
        protected Vector3[] _massesPos;
        protected FlexiblePartManipulatorMesherBase _flexiblePartManipulatorMesher;

        public LDrawPart FlexiblePart { get; private set; }

        public Transform FlexiblePartTransform { get; private set; }

        public LDrawPart HeadPart { get; protected set; }

        public LDrawPart TailPart { get; protected set; }

        public float Radius { get; protected set; }

        public bool DoCollide { get; protected set; }

        public bool SelfCollide { get; protected set; }

        public float LinkLength { get; protected set; }

        public float TotalLength { get; protected set; }

        public List<Transform> LinkTransformList { get; } = new List<Transform>();

        public List<Spring> Springs { get; } = new List<Spring>();

        public List<IConstraint> Constraints { get; } = new List<IConstraint>();

        public Vector3[] MassesPos => _massesPos;

        public Transform HeadTransform => _headPartTransform;

        public Transform TailTransform => _tailPartTransform;

        /// <summary>
        /// The end parts' positions in the flexible part's space; moving one bends the part.
        /// </summary>
        public Vector3 HeadPosition
        {
            get => _headPartTransform.localPosition;
            set => _headPartTransform.localPosition = value;
        }

        public Vector3 TailPosition
        {
            get => _tailPartTransform.localPosition;
            set => _tailPartTransform.localPosition = value;
        }

        public virtual async UniTask InitializeAsync(LDrawPart part, Transform partTransform)
        {
            FlexiblePart = part;
            FlexiblePartTransform = partTransform;
            // Cleared before the subclass looks up the end parts, so no transform from an earlier
            // part survives.
            _headPartTransform = null;
            _tailPartTransform = null;
            FindAndSetHeadAndTailPart();
            await ConfigureManipulatorAsync();
        }

        protected abstract void FindAndSetHeadAndTailPart();

        protected abstract UniTask ConfigureManipulatorAsync();

        protected abstract void UpdateMassesPosition();

        private void Update()
        {
            // Nothing is simulated or meshed until a mesher has been set.
            if (_flexiblePartManipulatorMesher == null)
            {
                return;
            }
            Simulate();
            UpdateMassesPosition();
            _flexiblePartManipulatorMesher.BuildMesh();
        }

        /// <summary>
        /// Relaxes the springs: each pass moves the two ends of a stretched or squeezed spring toward
        /// its rest length (a fixed end stays), pushes apart masses closer than two radii when
        /// SelfCollide is set, and applies the constraints.
        /// </summary>
        private void Simulate()
        {
            // The temporary list is always disposed in finally, even if a constraint throws.
            var buffer = new NativeList<NativeFlexibleMass>(_masses.Count, Allocator.Temp);
            try
            {
                foreach (var mass in _masses)
                {
                    buffer.Add(new NativeFlexibleMass { Pos = mass.Pos, Vel = mass.Vel });
                }
                var array = buffer.AsArray();
                for (var iteration = 0; iteration < k_Iterations; iteration++)
                {
                    foreach (var spring in Springs)
                    {
                        // The fraction tends to 1 for stiff springs and to 0 for weak ones.
                        Separate(array, spring.MassIndexA, spring.MassIndexB, spring.RestLength, spring.SpringConstant / (spring.SpringConstant + 2 * _mass), false);
                    }
                    if (SelfCollide)
                    {
                        for (var i = 0; i < _masses.Count; i++)
                        {
                            // j starts at i + 2, so adjacent masses are never tested. Any other
                            // pair closer than 2 * Radius is pushed fully apart.
                            for (var j = i + 2; j < _masses.Count; j++)
                            {
                                Separate(array, i, j, 2 * Radius, 1f, true);
                            }
                        }
                    }
                    foreach (var constraint in Constraints)
                    {
                        constraint.Apply(this, array);
                    }
                }
                // Separate never changes velocity, so Vel changes here only if a constraint
                // altered it.
                for (var i = 0; i < _masses.Count; i++)
                {
                    _masses[i].Pos = array[i].Pos;
                    _masses[i].Vel = array[i].Vel;
                }
            }
            finally
            {
                buffer.Dispose();
            }
        }

        /// <summary>
        /// Moves masses a and b so that their distance approaches length by the stiffness fraction.
        /// With onlyApart it acts only when they are closer than length. A fixed mass stays put and
        /// the other takes the whole correction; otherwise each takes half. Example: distance 12,
        /// length 10, stiffness 0.5 gives a correction of length 1 along a to b, so two free masses
        /// each move 0.5 toward each other.
        /// </summary>
        private void Separate(NativeArray<NativeFlexibleMass> array, int a, int b, float length, float stiffness, bool onlyApart)
        {
            var massA = array[a];
            var massB = array[b];
            Vector3 delta = (Vector3)massB.Pos - massA.Pos;
            float distance = delta.magnitude;
            // Coincident masses are skipped because the direction is undefined and the division by
            // distance would explode.
            if (distance < 1E-6f || (onlyApart && distance >= length))
            {
                return;
            }
            // The fixed flags come from the managed masses, because the native copy carries only
            // position and velocity.
            bool fixedA = _masses[a].IsFixed;
            bool fixedB = _masses[b].IsFixed;
            if (fixedA && fixedB)
            {
                return;
            }
            Vector3 correction = delta * ((distance - length) / distance * stiffness);
            if (fixedA)
            {
                massB.Pos = (Vector3)massB.Pos - correction;
            }
            else if (fixedB)
            {
                massA.Pos = (Vector3)massA.Pos + correction;
            }
            else
            {
                massA.Pos = (Vector3)massA.Pos + correction * 0.5f;
                massB.Pos = (Vector3)massB.Pos - correction * 0.5f;
            }
            // The elements are structs, so the changed copies must be written back.
            array[a] = massA;
            array[b] = massB;
        }
    }
}
