// Stand-in for the engine's Camera: a perspective camera on its object's transform, looking along its
// z axis, that projects world points to pixels in its pixelRect. No rendering.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public Color backgroundColor { get; set; }

        public Rect pixelRect { get; set; } = new Rect(0f, 0f, Screen.width, Screen.height);

        // x and y in pixels from the rect's lower left corner, z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float focal = pixelRect.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float z = Math.Abs(local.z) < 1E-6f ? 1E-6f : local.z;
            return new Vector3(pixelRect.x + pixelRect.width / 2f + local.x * focal / z,
                pixelRect.y + pixelRect.height / 2f + local.y * focal / z, local.z);
        }

        // The world point at a pixel of its rect and z in front of the camera (the inverse of WorldToScreenPoint).
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float focal = pixelRect.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return transform.TransformPoint(new Vector3((position.x - pixelRect.x - pixelRect.width / 2f) * position.z / focal,
                (position.y - pixelRect.y - pixelRect.height / 2f) * position.z / focal, position.z));
        }

        // The ray from the camera through a pixel of its rect (the inverse of WorldToScreenPoint).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float focal = pixelRect.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            var local = new Vector3((pos.x - pixelRect.x - pixelRect.width / 2f) / focal, (pos.y - pixelRect.y - pixelRect.height / 2f) / focal, 1f);
            return new Ray(transform.position, transform.TransformDirection(local.normalized));
        }
    }
}
