/*
 * Runs a level that may open with a time-lapse cutscene and then a scripted play section, while
 * Update watches for the tree dying and feeds the first tree energy. Start fixes the camera size,
 * plays Cutscene only if timeLapseGroup is active, and then starts Level. Level waits on
 * LevelState flags and on the cached total tree bounds reaching heights 5 and then 15. It then
 * sets reachedTop, fades the wind through FadeWindOut and TweenEmissionRate, zooms out and shows
 * the credits. Update reads reachedTop and postCivTouchedFirstStar each frame.
 */
using UnityEngine;
using System.Collections;

public class PostCiv : LittleMissBehaviour
{
	public TimeLapse timeLapse;
	public GameObject timeLapseGroup;
	public GameObject levelGroup;

	public ParticleSystem windEffect;
	public ParticleSystem windEffectLevel;

	public EndCredits endCredits;

	public GameObject buildingsGroup;
	public Tree tree;
	public ParticleSystem timelapseSmoke;
	public ParticleSystem smogEffect;

	public Zone backupZone;

	public GameObject firstStar;
	public CameraFocusPoint firstStarFocusPoint;

	private bool reachedTop = false;

	private float defaultCamSize;

	private IEnumerator Start()
	{
		// On widescreen the main camera size is forced to 17; otherwise it keeps its current size,
		// and either value is stored in defaultCamSize.
		defaultCamSize = Camera.main.orthographicSize = GameState.Instance.IsWidescreen() ? 17 : Camera.main.orthographicSize;

		if(timeLapseGroup.activeInHierarchy)
		{
			// Waiting on the nested coroutine keeps Level from starting until the cutscene's final
			// wait has finished.
			yield return StartCoroutine(Cutscene());
		}

		StartCoroutine(Level());
	}

	private IEnumerator Cutscene()
	{
		LevelState.Instance.starsScore.ToggleMarkers(false);

		Music.Instance.FadeOut(3);
		CameraController.FadeInCamera(8f);
		timeLapse.Play();

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(
			new Vector3(-35, 0, 0),
				10f,
				15f
		);

		yield return new WaitForEndOfFrame();

		backupZone.gameObject.SetActive(false);

		yield return new WaitForSeconds(14);

		windEffect.gameObject.SetActive(true);

		yield return new WaitForSeconds(2);

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(
			new Vector3(0, 0, CameraController.DEFAULT_Z),
				5f,
				defaultCamSize
		);
		Music.Instance.PlayEndingMusic();

		yield return new WaitForSeconds(4);
	}

	private IEnumerator Level()
	{
		tree.gameObject.SetActive(true);
		// Level marks the tree as planted itself, so any code polling plantedTree sees it set
		// without player input.
		GameState.Instance.player.plantedTree = true;

		yield return new WaitForSeconds(7f);

		buildingsGroup.SetActive(false);

		firstStarFocusPoint.isActive = true;

		LeanTween.moveLocalY(firstStar,  3.5f, 14).setEase(LeanTweenType.easeInOutSine);

		windEffect.gameObject.SetActive(false);

		yield return new WaitForSeconds(5);

		LevelState.Instance.camController.SetDefaults(3.5f, new Vector3(0, -2, 0));

		yield return new WaitForSeconds(2f);

		LevelState.Instance.StopCutscene();

		yield return new WaitForSeconds(1f);

		// Blocks until LevelState reports the first star touched; Update clears this flag again if
		// the tree dies.
		while(!LevelState.Instance.postCivTouchedFirstStar) { yield return null; }

		LevelState.Instance.allowManualPanZoom = false;
		LevelState.Instance.camController.StartSmartCam();

		// Both loops sample the cached bounds every 0.1 seconds. The first ends once the top of
		// the trees reaches y 5, and the second, starting a second later, ends once it reaches y
		// 15.
		Bounds bounds;
		do 
		{
			bounds = GameState.Instance.GetCachedTotalTreeBounds();
			yield return new WaitForSeconds(0.1f);
		} while(bounds.max.y < 5);

		yield return new WaitForSeconds(1f);

		do 
		{
			bounds = GameState.Instance.GetCachedTotalTreeBounds();
			yield return new WaitForSeconds(0.1f);
		} while(bounds.max.y < 15);

		// From here Update keeps feeding energy even if postCivTouchedFirstStar is cleared later.
		reachedTop = true;

		timelapseSmoke.Stop();

		StartCoroutine(FadeWindOut());

		LevelState.Instance.camController.ZoomCameraTowardsOverTime(
			new Vector3(0, 15f, 0), 
			20f, 
			15f
		);

		LevelState.Instance.allowManualPanZoom = false;
		LevelState.Instance.allowSmartCam = false;
		GameState.Instance.player.disablePruningBranches = true;

		yield return new WaitForSeconds(6f);

		LevelState.Instance.StartCutscene();

		yield return new WaitForSeconds(6f);

		smogEffect.Stop();

		GameState.Instance.UpdateLevelState(false);

		endCredits.gameObject.SetActive(true);
	}

	/// <summary>
	/// Fades the level wind's audio to silence and its emission rate from 4 to 0, both over 6
	/// seconds, then stops the particle system after the same 6 seconds.
	/// </summary>
	private IEnumerator FadeWindOut()
	{
		iTween.AudioTo(windEffectLevel.gameObject, iTween.Hash(
			"volume", 0.0f,
			"easetype", iTween.EaseType.easeInQuad,
			"time", 6f
		));

		// The onupdate entry calls TweenEmissionRate on this object by name, so renaming that
		// method silently stops the emission fade.
		iTween.ValueTo(windEffectLevel.gameObject, iTween.Hash(
			"from", 4f,
			"to", 0f,
			"time", 6f,
			"easetype", iTween.EaseType.easeInQuad,
			"onupdate", "TweenEmissionRate",
			"onupdatetarget", this.gameObject
		));

		yield return new WaitForSeconds(6);

		windEffectLevel.Stop();
	}

	private void TweenEmissionRate(float val)
	{
		// The emission module is a struct wrapper, yet setting rateOverTime through this local
		// copy still changes the particle system.
		ParticleSystem.EmissionModule emission = windEffectLevel.emission;
		emission.rateOverTime = val;
	}

	private void Update()
	{
		// tree is now dead
		if( tree == null && !backupZone.gameObject.activeInHierarchy)
		{
			// After the backup zone is shown, the activeInHierarchy check fails on later frames,
			// so this block runs once per tree death.
			LevelState.Instance.postCivTouchedFirstStar = false;
			LevelState.Instance.lostLevel = true;
			backupZone.gameObject.SetActive(true);
			GameGUI.Instance.ToggleZones(true, true, 1.5f);
		}

		// Gives trees[0] 0.1 energy per second once the top is reached or while the first star is
		// touched; scaling by deltaTime keeps the rate independent of frame rate.
		if(GameState.Instance.trees.Count > 0)
		{
			if(reachedTop)
			{
				GameState.Instance.trees[0].AddEnergy(0.1f * Time.deltaTime, false);
			}
			else if (LevelState.Instance.postCivTouchedFirstStar)
			{
				GameState.Instance.trees[0].AddEnergy(0.1f * Time.deltaTime, false);
			}
		}

		// Once the level is lost, manual pan and zoom are re-enabled every frame, overriding the
		// false that Level sets.
		if(LevelState.Instance.lostLevel)
		{
			LevelState.Instance.allowManualPanZoom = true;
		}
	}
}
