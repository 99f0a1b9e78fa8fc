using UnityEngine;

namespace Script.UI_Script.Viewport
{
    /// <summary>
    /// One 3D view of the model: its camera object, which takes the background colour of the
    /// appearance preferences.
    /// </summary>
    public class StudioViewport : MonoBehaviour
    {
        public GameObject ViewportCamera_go;

        public ViewportCameraRig ViewportCameraRig;

        public ViewportBrickControl ViewportBrickControl;

        /// <summary>
        /// The orbit control of this view's camera rig.
        /// </summary>
        public OrbitControl OrbitControl => ViewportCameraRig != null ? ViewportCameraRig.OrbitControl : null;

        private void Awake()
        {
            ViewportsManager.Instance.ViewportList.Add(this);
            if (ViewportsManager.Instance.CurrentViewport == null)
            {
                ViewportsManager.Instance.CurrentViewport = this;
            }
        }

        private void OnDestroy()
        {
            ViewportsManager.Instance.ViewportList.Remove(this);
            if (ViewportsManager.Instance.CurrentViewport == this)
            {
                ViewportsManager.Instance.CurrentViewport = null;
            }
        }

        /// <summary>
        /// Moves the camera along its view direction until the open model's bounds fill the view. No frames are
        /// drawn here, so the animated move takes no time.
        /// </summary>
        public void zoomToFit(bool isAnimated)
        {
            zoomToFit(ViewportCamera_go != null ? ViewportCamera_go.GetComponent<Camera>() : null,
                BLStudio.Instance != null ? BLStudio.Instance.LoadedFile?.ActiveModel : null);
        }

        /// <summary>
        /// Moves camera along its view direction until model's bounds fill its view.
        /// </summary>
        public static void zoomToFit(Camera camera, LDrawModel model)
        {
            if (camera == null || model == null)
            {
                return;
            }

            zoomToFit(camera, model.Bounds);
        }

        /// <summary>
        /// Moves camera to look at the bounds' centre, along its view direction, from where the bounds fill its view.
        /// </summary>
        public static void zoomToFit(Camera camera, Bounds bounds)
        {
            var distance = bounds.extents.magnitude / (float)System.Math.Sin(camera.fieldOfView * System.Math.PI / 360.0);
            camera.transform.position = bounds.center - camera.transform.forward * distance;
        }

        public void reConfigureBackgroundColor()
        {
            var camera = ViewportCamera_go != null ? ViewportCamera_go.GetComponent<Camera>() : null;
            if (camera != null)
            {
                camera.backgroundColor = Preferences.Instance.Appearance.BackGroundColor.Value;
            }
        }
    }
}
