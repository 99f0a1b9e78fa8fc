/*
 * Sets up a spring-mass simulation for a chain part whose two ends are tip pieces. The tip
 * children are the head and tail, and every other drawable child counts as a link. The head and
 * tail become pinned end masses with one free mass per saved control point between them, and a
 * spring of link length joins each neighbouring pair. Point constraints tie the end masses to the
 * tip transforms. ChainMesher later reads LinkTransformList, MassesPos and LinkPositionOffset to
 * place the links again.
 */
using Cysharp.Threading.Tasks;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class ChainManipulator : FlexiblePartManipulatorBase
    {
        public bool IsShortChain { get; set; }
        /// <summary>
        /// Public so ChainMesher can turn it by each link's rotation when it places that link, and
        /// so saved control points can be made from link positions.
        /// </summary>
        public readonly Vector3 LinkPositionOffset = new Vector3(0, 0, -2.75f);
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 2, -16);
        private const string k_TipPartName = "208.dat";
        private const string k_TipVariantPartName = @"s/15532s01.dat";

        private const float k_LinkLength_Chain = 13.75f; // for long chain
        private const float k_LinkLength_Chain_Short = 12.75f;

        private const float k_SpringConstant = 20;
        private const float k_Radius = 4.5f;

        public override UniTask InitializeAsync(LDrawPart part, Transform partTransform)
        {
            // Must run before the base initialization, because ConfigureManipulatorAsync picks the
            // link length from IsShortChain.
            IsShortChain = part.Model.PartInfo.FlexiblePartType == FlexiblePartType.ShortChain;
            return base.InitializeAsync(part, partTransform);
        }

        /// <summary>
        /// The first child whose name starts with a tip name becomes the head. Each later match
        /// overwrites the tail, so with more than two tips the last one wins.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (var i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var child = FlexiblePartTransform.GetChild(i);

                if (child.gameObject.name.StartsWith(k_TipPartName) || child.gameObject.name.StartsWith(k_TipVariantPartName))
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
            LinkLength = IsShortChain ? k_LinkLength_Chain_Short : k_LinkLength_Chain;
            // The tip offset is turned by the tip's local rotation, so the end mass sits at the
            // attachment point and not at the tip's origin.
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

            // For example, 10 links of 13.75 give 137.5.
            TotalLength = LinkTransformList.Count * LinkLength;

            // With 10 links there are 9 control points, so 11 masses and 10 springs. The 10 rest
            // lengths add up to TotalLength.
            var controlPointCount = LinkTransformList.Count - 1; // actually it doesn't include head part and tail part.
            // Saved control points are kept only when their count matches the current link count.
            // Otherwise they are rebuilt from the link positions shifted by LinkPositionOffset.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null ||
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count != controlPointCount)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart = new();
                for (var i = 0; i < controlPointCount; i++)
                {
                    FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(LinkTransformList[i].localPosition + LinkPositionOffset);
                }
            }

            var mass1 = new Mass(_mass, headPosition, true);
            var mass2 = new Mass(_mass, tailPosition, true);

            _masses.Clear();
            _masses.Add(mass1);
            for (var i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                var mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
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
            // The first and last masses are pinned to the head and tail transforms through the
            // same offsets used above.
            var pc = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(pc);
            pc = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pc);

            // Two extra slots pad the array, one before the first mass and one after the last.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();
            _flexiblePartManipulatorMesher = new ChainMesher(this);
            return UniTask.CompletedTask;
        }

        protected override void UpdateMassesPosition()
        {
            for (var i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // The end positions are copied into the padding slots so the first and last real
            // positions each have a neighbour on both sides.
            _massesPos[0] = _massesPos[1];
            _massesPos[^1] = _massesPos[^2];
        }
    }
}
