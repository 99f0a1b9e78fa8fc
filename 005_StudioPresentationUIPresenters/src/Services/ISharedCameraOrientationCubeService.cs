using Studio.Presentation.Camera;
using UnityEngine;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// The one cube model every viewport's orientation cube draws and hit-tests.
    /// </summary>
    public interface ISharedCameraOrientationCubeService
    {
        void RenderCubeToTexture(IOrientationCube.CubeState state, RenderTexture texture);

        /// <summary>
        /// The face under a point of the cube's view, in 0..1 from its bottom-left corner.
        /// </summary>
        bool TryGetHitCubeFaceForClickPoint(IOrientationCube.CubeState state, Vector2 viewportPoint, out CubeFace face);
    }
}
