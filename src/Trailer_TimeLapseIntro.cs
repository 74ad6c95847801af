/*
 * Plays a trailer intro: the camera zooms to cameraEnd's position at the camera depth with size 3
 * over 20 seconds, and the time lapse starts 4 seconds into that zoom.
 */
using UnityEngine;
using System.Collections;

public class Trailer_TimeLapseIntro : LittleMissBehaviour
{
	public TimeLapse timeLapse;
	public Transform cameraEnd;

	private Vector3 camFinalPos;
	private float camFinalSize;


	private IEnumerator Start()
	{
		float endSize = 3;

		Vector3 endPos = cameraEnd.position;
		endPos.z = CameraController.DEFAULT_Z;

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(endPos, endSize, 20);

		yield return new WaitForSeconds(4);

		timeLapse.Play();
	}
}
