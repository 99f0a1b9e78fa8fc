// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): a part's bone (placement).
using System;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlBone
    {
        public Guid Uuid;
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.identity;

        /// <summary>
        /// The placement as one matrix, made from and split into Position and Rotation.
        /// </summary>
        public Matrix4x4 Transformation
        {
            get => Matrix4x4.TRS(Position, Rotation, Vector3.one);
            set
            {
                Position = value.GetPosition();
                Rotation = value.rotation;
            }
        }
    }
}
