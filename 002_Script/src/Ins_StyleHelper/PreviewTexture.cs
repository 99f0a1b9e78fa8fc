using Studio.Application;
using Studio.DataModel.Info;
using UnityEngine;

namespace Ins_StyleHelper
{
    public class PreviewTexture
    {
        public static Vector2 CalculateTextureSize(LDrawPart part, float scale)
        {
            LDrawModel partModel = part.Model;
            CameraControlInfo cameraControlInfo = new CameraControlInfo();
            // Adds 4 units of padding on every axis before the size is used for the zoom distance.
            Vector3 vector = partModel.Bounds.size + new Vector3(4f, 4f, 4f);
            // The model's own render angle is used when it is non-zero; otherwise the angle is
            // looked up by part name. Angles are converted from degrees to radians.
            if (partModel.PartInfo != null && partModel.PartInfo.RenderAngleOffset != Vector3.zero)
            {
                cameraControlInfo.rotationForModel_x = partModel.PartInfo.RenderAngleOffset.x * ((float)System.Math.PI / 180f);
                cameraControlInfo.rotationForModel_y = partModel.PartInfo.RenderAngleOffset.y * ((float)System.Math.PI / 180f);
                cameraControlInfo.rotationForModel_z = partModel.PartInfo.RenderAngleOffset.z * ((float)System.Math.PI / 180f);
            }
            else
            {
                PartInfo partInfo = PartIdInfoManager.Instance.GetCustomPreviewAngleFromLDrawItemNo(part.PartName);
                cameraControlInfo.rotationForModel_x = partInfo.RenderAngleOffset.x * ((float)System.Math.PI / 180f);
                cameraControlInfo.rotationForModel_y = partInfo.RenderAngleOffset.y * ((float)System.Math.PI / 180f);
                cameraControlInfo.rotationForModel_z = partInfo.RenderAngleOffset.z * ((float)System.Math.PI / 180f);
            }

            cameraControlInfo.targetPos = partModel.Bounds.center;
            // The zoom distance is never below 100, so very small parts still keep the camera at a
            // distance.
            cameraControlInfo.zoomDistance = Mathf.Max(100f, vector.magnitude * 10f);
            // A larger scale gives a smaller orthographic scale, so the part is rendered larger.
            cameraControlInfo.orthographicScale = 550f / scale;
            Rect screenRectForPart = Ins_RenderTextureWorldExtension.Current.GetScreenRectForPart(part, cameraControlInfo, 1);
            // The rect size is multiplied by the document height, so the rect is treated as
            // normalized to that height.
            return screenRectForPart.size * Ins_InsData.Current.DocumentHeight;
        }

        /// <summary>
        /// Ideally, this should be replaced with a proper single CalculateTextureSize call once we can have the same max texture size on all platforms. At the moment getting orthographic size only reearly affects WeGL due to smaller texture resolution.
        /// </summary>
        public static Vector2 CalculateTextureSize(Vector3 size, float scale)
        {
            // Each side is at least 2, so even an empty size never produces a zero-sized texture.
            float x = (float)System.Math.Max((size.x * 0.85f + size.z * 0.4f) * scale, 2.0);
            float y = (float)System.Math.Max((size.x * 0.35f + size.z * 0.42f + size.y * 0.6f) * scale, 2.0); // This is for WebGL. Orthographic size is limited.
            return new Vector2(x, y);
        }

        /// <summary>
        /// Ideally, this should be replaced with a proper single CalculateTextureSize call once we can have the same max texture size on all platforms. At the moment getting orthographic size only reearly affects WeGL due to smaller texture resolution.
        /// </summary>
        public static float CalculateCameraOrthographicSize(LDrawPart part, float orthographicScale = 1f)
        {
            Vector3 size = part.Model.Bounds.size;
            // Divides by orthographicScale, so passing 0 gives infinity.
            return (size.x * 0.35f + size.z * 0.35f + size.y * 0.5f) / orthographicScale;
        }
    }
}
