using UnityEngine;

namespace Studio.Presentation.Camera
{
    /// <summary>
    /// The orientation cube of a viewport.
    /// </summary>
    public interface IOrientationCube
    {
        /// <summary>
        /// What the cube shows: its rotation and the face under the pointer, if any.
        /// </summary>
        public record struct CubeState
        {
            public Quaternion Rotation { get; init; }

            public CubeFace? HoveredFace { get; init; }
        }
    }
}
