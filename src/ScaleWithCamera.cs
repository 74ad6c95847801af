/*
 * Each frame rescales the object from its starting scale by the camera's vertical size ratio.
 */
using UnityEngine;

public class ScaleWithCamera : LittleMissBehaviour {
	private Vector3 defaultScale;
	
	public float maxScaleX = -1;
	
	void Start() {
		this.defaultScale = transform.localScale;
	}
	
	void Update() {
		Vector3 scale = this.defaultScale * CameraController.GetSizeRatio().y;
		// A non-positive maxScaleX disables the cap; otherwise all axes shrink together, so x 4
		// capped at 2 halves everything.
		if (maxScaleX > 0 && scale.x > maxScaleX) {
			float ratio = maxScaleX / scale.x;
			scale *= ratio;
		}
		transform.localScale = scale;
	}
}
