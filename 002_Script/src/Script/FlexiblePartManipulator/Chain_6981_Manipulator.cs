/*
 * Sets up the spring-mass simulation for a chain whose two ends are tip parts of a single name,
 * with a fixed link length. The head mass and the tail mass are pinned through point constraints
 * to the tip transforms, with the tip offset applied. Every link except the last adds one free
 * mass at that link's current local position, and springs join each neighbouring pair of masses.
 * No control points are saved or reused, so the shape comes from the link transforms each time it
 * is configured. Chain_6981_Mesher then places the links from the simulated positions.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Chain_6981_Manipulator : FlexiblePartManipulatorBase
    {
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 13, 0);
        private const string k_TipPartName = "6981k01.dat";

        private const float k_LinkLength_Chain = 13.75f; // for long chain

        private const float k_SpringConstant = 20;
        private const float k_Radius = 4.5f;

        /// <summary>
        /// The first matching child becomes the head, and each later match overwrites the tail.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (var i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var child = FlexiblePartTransform.GetChild(i);

                if (child.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = child;
                        HeadPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = child;
                        TailPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            Radius = k_Radius;
            _springConstant = k_SpringConstant;

            DoCollide = true;
            SelfCollide = true;
            LinkLength = k_LinkLength_Chain;
            var headPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            var tailPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;
            LinkTransformList.Clear();
            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                var childPart = gameObject.transform.GetChild(i).gameObject;
                if (childPart.GetComponent<DrawableElement>() != null && childPart.transform != _headPartTransform && childPart.transform != _tailPartTransform)
                {
                    LinkTransformList.Add(childPart.transform);
                }
            }

            // For example, 8 links give 8 × 13.75 = 110.
            TotalLength = LinkTransformList.Count * LinkLength;


            var mass1 = new Mass(_mass, headPosition, true);
            var mass2 = new Mass(_mass, tailPosition, true);

            _masses.Clear();
            _masses.Add(mass1);
            // Because the last link is skipped, 8 links give 7 free masses, 9 masses in all and 8
            // springs. The spring lengths then add up to TotalLength.
            for (var i = 0; i < LinkTransformList.Count - 1; i++)
            {
                var mass = new Mass(_mass, LinkTransformList[i].localPosition, false);
                _masses.Add(mass);
            }

            _masses.Add(mass2);

            Springs.Clear();
            for (var i = 0; i < _masses.Count - 1; i++)
            {
                var spring = new Spring(i, i + 1, _springConstant, LinkLength);
                Springs.Add(spring);
            }

            Constraints.Clear();
            var pc = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(pc);
            pc = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pc);

            // The array has one padding slot before the masses and one after them.
            // UpdateMassesPosition fills these slots with copies of the end positions.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();
            _flexiblePartManipulatorMesher = new Chain_6981_Mesher(this);
            return UniTask.CompletedTask;
        }

        protected override void UpdateMassesPosition()
        {
            for (var i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            _massesPos[0] = _massesPos[1];
            _massesPos[^1] = _massesPos[^2];
        }
    }
}
