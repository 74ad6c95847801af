/*
 * Plays a trailer shot that records the camera's scene position and size as the final framing,
 * jumps the camera to cameraStart, and zooms back over 30 seconds while the time lapse plays.
 * After trailer mode is enabled, it fades in the out-now and badge groups, fades them and the
 * title out, and then shows the second screen.
 */
using UnityEngine;
using System.Collections;

public class Trailer_TimeLapse : LittleMissBehaviour
{
	public TimeLapse timeLapse;

	public Transform cameraStart;
	public SpriteRenderer titleSprite;

	public CanvasGroup outNowGroup;
	public CanvasGroup badgeGroup;
	public CanvasGroup secondScreenGroup;

	private Vector3 camFinalPos;
	private float camFinalSize;

	private IEnumerator Start()
	{

		timeLapse.Play();

		camFinalPos = Camera.main.transform.position;
		camFinalSize = Camera.main.orthographicSize;

		// The start size is cameraStart's x scale over 16, times the default size; for example, a
		// scale of 8 gives half the default size.
		float startSize = cameraStart.transform.localScale.x / 16f * CameraController.GetDefaultSize();

		Vector3 pos = cameraStart.position;
		// z is set to the camera's depth so the camera stays in front of the scene.
		pos.z = CameraController.DEFAULT_Z;

		Camera.main.transform.position = pos;
		Camera.main.orthographicSize = startSize;

		// time lapse
		LevelState.Instance.camController.ZoomCameraTowardsOverTime(camFinalPos, camFinalSize, 30);
		// TrailerMode is called at the end of the first frame, after the zoom has started.
		yield return new WaitForEndOfFrame();
		GameState.Instance.TrailerMode();

		yield return new WaitForSeconds(23.5f);

		// The badge group follows 0.66 seconds later, and both stay up about 5.5 seconds before
		// fading out over 1 second.
		GameGUI.Instance.FadeGroupIn(outNowGroup, 2.5f);
		yield return new WaitForSeconds(0.66f);

		GameGUI.Instance.FadeGroupIn(badgeGroup, 2.5f);
		yield return new WaitForSeconds(5.5f);

		GameGUI.Instance.FadeGroupOut(outNowGroup, 1f);
		GameGUI.Instance.FadeGroupOut(badgeGroup, 1f);

		GameState.Instance.ColorTo(titleSprite.gameObject, new Color(1,1,1,0), 1f);

		yield return new WaitForSeconds(1f);

		GameGUI.Instance.FadeGroupIn(secondScreenGroup, 1f);
	}
}
