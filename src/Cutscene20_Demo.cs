/*
 * Runs a demo level's opening and closing as one Start coroutine. It fades the camera in and hands
 * control to the player by stopping the cutscene and showing the zones. It then waits until the
 * player has planted a tree. After that it zooms toward cameraEnd, locks the camera controls,
 * shows the outro splash, restarts the cutscene and finally restarts the demo.
 */
using UnityEngine;
using System.Collections;

public class Cutscene20_Demo : LittleMissBehaviour
{
	public BadNode badNode;
	public Renderer circleMeshRenderer;
	public SpriteRenderer sunSprite;
	public SpriteRenderer sunGlowSprite;
	public Color sunStartColor;
	public Color sunGlowStartColor;

	public Transform cameraEnd;

	private IEnumerator Start()
	{
		GameState.Instance.ColorFrom(sunGlowSprite.gameObject, sunGlowStartColor, 20);

		LevelState.Instance.starsScore.ToggleMarkers(false);

		CameraController.FadeInCamera(6);
		yield return new WaitForSeconds(5.5f);

		GameGUI.Instance.Tutorials();
		GameGUI.Instance.ToggleZones(true, true);

		LevelState.Instance.StopCutscene();

		yield return new WaitForSeconds(3f);

		LevelState.Instance.starsScore.ToggleMarkers(true, 3);

		// Polls once per frame, and nothing after this loop runs until plantedTree becomes true.
		while(!GameState.Instance.player.plantedTree)
		{
			yield return null;
		}

		yield return new WaitForSeconds(3f);

		// Scales the default camera size by cameraEnd's x scale relative to 2.7; for example, a
		// scale of 5.4 gives twice the default size.
		float endSize = cameraEnd.transform.localScale.x / 2.7f * CameraController.GetDefaultSize();
		LevelState.Instance.camController.ZoomCameraTowardsOverTime(
			cameraEnd.transform.position, 
			endSize, 
			40);

		LevelState.Instance.allowManualPanZoom = false;
		LevelState.Instance.allowSmartCam = false;

		yield return new WaitForSeconds(10f);
		DemoGUI.Instance.Demo_ShowOutroSplash();

		yield return new WaitForSeconds(5f);

		LevelState.Instance.StartCutscene();

		yield return new WaitForSeconds(20f);
		DemoGUI.Instance.Demo_Restart();
	}
}
