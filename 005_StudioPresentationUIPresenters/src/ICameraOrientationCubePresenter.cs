using System;
using Studio.View.SubComponents;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters
{
    /// <summary>
    /// Drives a viewport's orientation cube: follows the camera's rotation and reports the orientation a click on
    /// a face asks for.
    /// </summary>
    public interface ICameraOrientationCubePresenter : IDisposable
    {
        ICameraOrientationCubeViewComponent ViewComponent { get; }

        RenderTexture RenderTexture { get; }

        Quaternion CameraRotation { get; set; }

        event Action<Studio.Presentation.Camera.CameraOrientation> OrientationSelected;
    }
}
