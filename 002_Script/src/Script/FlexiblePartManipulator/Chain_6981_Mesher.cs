/*
 * Places each link of a Chain_6981 along the simulated curve. Every link is sampled at the middle
 * of its segment and given the same extra fixed rotation. After the links, the head and tail parts
 * are moved to their simulated positions.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Chain_6981_Mesher : FlexiblePartManipulatorMesherBase
    {
        private Vector3 _linkRot = new Vector3(90, 270, -90);
        private Chain_6981_Manipulator _chainManipulator;

        public Chain_6981_Mesher(Chain_6981_Manipulator chainManipulator)
        {
            _chainManipulator = chainManipulator;
        }

        public override void BuildMesh()
        {
            var q = Quaternion.Euler(_linkRot);
            float prevCoeff = 0;
            Vector3 p = Vector3.zero, center = Vector3.zero;
            var parts = _chainManipulator.LinkTransformList;
            var partCount = parts.Count;
            for (var i = 0; i < partCount; i++)
            {
                if (_chainManipulator.LinkTransformList[i])
                {
                    // Half-step sampling puts each link at the middle of a segment. With 8
                    // segments (MassesPos length 11), link 0 gets 0.0625 and link 7 gets 0.9375.
                    var thisCoeff = (i + 0.5f) / (_chainManipulator.MassesPos.Length - 3);
                    var quat = GetLinkQuat(thisCoeff, prevCoeff, out p, out center, _chainManipulator) * q;
                    prevCoeff = thisCoeff;
                    parts[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(center, quat, Vector3.one);
                }
            }

            _chainManipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.HeadPosition;
            _chainManipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.TailPosition;
        }
    }
}
