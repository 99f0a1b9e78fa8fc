/*
 * Shows a fixed tooltip for the align-to-center control while hovered.
 */
using UnityEngine;

public class RenderImage_AlignToCenter : MonoBehaviour {
	private void OnTooltip(bool isShow){
		if (isShow) {
			UITooltip.Show("Align the object to the camera center");
		}
	}
}
