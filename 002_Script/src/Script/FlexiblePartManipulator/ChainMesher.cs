/*
 * Places the chain links along the simulated curve. For each link it gets a centre and a rotation
 * from GetLinkQuat, shifts the centre by the rotated link offset, and alternates two fixed
 * rotations between links. It stores each result as the link's transform matrix, then moves the
 * head and tail parts to their simulated positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class ChainMesher : FlexiblePartManipulatorMesherBase
    {
        private Vector3 _linkRot = new Vector3(90, 270, -90);
        private Vector3 _linkRot1 = new Vector3(0, 270, -90);
        private ChainManipulator _chainManipulator;

        public ChainMesher(ChainManipulator chainManipulator)
        {
            _chainManipulator = chainManipulator;
        }

        public override void BuildMesh()
        {
            var q = Quaternion.Euler(_linkRot);
            var q1 = Quaternion.Euler(_linkRot1);
            float prevCoeff = 0;
            Vector3 p = Vector3.zero, center = Vector3.zero;
            List<Transform> parts = _chainManipulator.LinkTransformList;
            var partCount = parts.Count;
            for (var i = 0; i < partCount; i++)
            {
                if (_chainManipulator.LinkTransformList[i])
                {
                    // MassesPos.Length − 3 equals the number of springs. With 11 masses (13 slots)
                    // the values run 0.1, 0.2 … 1.0.
                    var thisCoeff = (float)(i + 1) / (_chainManipulator.MassesPos.Length - 3);
                    var quat = GetLinkQuat(thisCoeff, prevCoeff, out p, out center, _chainManipulator);
                    prevCoeff = thisCoeff;
                    if (i != partCount - 1)
                    {
                        // Every link but the last writes its centre back into the saved control
                        // points, so the shape is kept for the next configuration. The list holds
                        // one entry fewer than there are links.
                        _chainManipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart[i] = center;
                    }

                    center += quat * _chainManipulator.LinkPositionOffset;
                    // Odd and even links get different fixed rotations, so each link is turned a
                    // different way from its neighbour.
                    if (i % 2 == 1)
                    {
                        quat *= q;
                    }
                    else
                    {
                        quat *= q1;
                    }

                    parts[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(center, quat, Vector3.one);
                }
            }

            _chainManipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.HeadPosition;
            _chainManipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _chainManipulator.TailPosition;
        }
    }
}
