using Studio.Presentation.Camera;
using UnityEngine;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// A unit cube at the origin, turned by the state's rotation and seen straight on along +z by an orthographic
    /// view ViewSize units across. Nothing is drawn here; hit tests cast the view's ray into the cube.
    /// </summary>
    public class SharedCameraOrientationCubeService : ISharedCameraOrientationCubeService
    {
        public const float ViewSize = 2f;

        public void RenderCubeToTexture(IOrientationCube.CubeState state, RenderTexture texture)
        {
        }

        public bool TryGetHitCubeFaceForClickPoint(IOrientationCube.CubeState state, Vector2 viewportPoint, out CubeFace face)
        {
            // The ray in the cube's own space.
            Quaternion toCube = Quaternion.Inverse(state.Rotation);
            Vector3 origin = toCube * new Vector3((viewportPoint.x - 0.5f) * ViewSize, (viewportPoint.y - 0.5f) * ViewSize, -10f);
            Vector3 direction = toCube * Vector3.forward;

            // Slab test: the entry face is the one whose slab the ray enters last.
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int axis = 0; axis < 3; ++axis)
            {
                float o = origin[axis];
                float d = direction[axis];
                if (Mathf.Abs(d) < 1e-6f)
                {
                    if (o < -0.5f || o > 0.5f)
                    {
                        face = default;
                        return false;
                    }

                    continue;
                }

                float t0 = (-0.5f - o) / d;
                float t1 = (0.5f - o) / d;
                if (t0 > t1)
                {
                    (t0, t1) = (t1, t0);
                }

                if (t0 > enter)
                {
                    enter = t0;
                    enterAxis = axis;
                }

                exit = Mathf.Min(exit, t1);
            }

            if (enterAxis < 0 || enter > exit)
            {
                face = default;
                return false;
            }

            bool positive = origin[enterAxis] + direction[enterAxis] * enter > 0f;
            face = enterAxis switch
            {
                0 => positive ? CubeFace.Right : CubeFace.Left,
                1 => positive ? CubeFace.Up : CubeFace.Down,
                _ => positive ? CubeFace.Forward : CubeFace.Back,
            };
            return true;
        }
    }
}
