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
