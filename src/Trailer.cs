/*
 * A scripted trailer shot. It fades the camera in, eases the main camera's position and
 * orthographic size together for 20 seconds, then makes a 4-second close zoom to size 0.3.
 */
using UnityEngine;
using System.Collections;

public class Trailer : MonoBehaviour {
	void Start()
	{
		CameraController.FadeInCamera(5);
		StartCoroutine(ZoomCamera());
	}
	
	IEnumerator ZoomCamera()
	{
		float time = 20;
		float cameraSize = 5;
		Vector3 pos = new Vector3(0, 2.7f, CameraController.DEFAULT_Z);
		LeanTween.move(Camera.main.gameObject, pos, time).setEase(LeanTweenType.easeInOutSine);
		// ValueTo tweens a number and calls TweenCameraSize on this object with each value, which
		// writes it to the camera. "from" is read when the call is made, so each stage starts from
		// the current size.
		iTween.ValueTo(Camera.main.gameObject, iTween.Hash("time", time, "from", Camera.main.orthographicSize, "to", cameraSize, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "TweenCameraSize", "onupdatetarget", gameObject));
		
		// The wait lasts one full stage, so the second pair of tweens never overlaps the first.
		yield return new WaitForSeconds(time);
		
		time = 4;
		cameraSize = 0.3f;
		pos = new Vector3(0, 6.17f, CameraController.DEFAULT_Z);
		LeanTween.move(Camera.main.gameObject, pos, time).setEase(LeanTweenType.easeInOutSine);
		iTween.ValueTo(Camera.main.gameObject, iTween.Hash("time", time, "from", Camera.main.orthographicSize, "to", cameraSize, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "TweenCameraSize", "onupdatetarget", gameObject));
	}
	
	void TweenCameraSize(float val)
	{
		Camera.main.orthographicSize = val;
	}
}
