/*
 * Holds one level scene's settings, which other scripts read through the static Instance, and runs
 * the level's flow. Awake publishes the instance and finds the camera controller and star score.
 * Each frame Update first handles a cutscene skip, then, once a player exists, wins the level when
 * its flower score reaches the goal, tracks whether every tree has failed, and in the last level
 * watches for a branch reaching the first star. A win tells the GUI, trees and flowers and saves
 * the level state. Later, FinishWinLevel or SkipLevel starts the FinishLevel coroutine, which
 * loads the next level or the level select. A shared finishingLevel flag lets only the first of
 * those two calls take effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One per level scene: the level's settings and its flow, from the first tree planted to the win
/// and on to the next level.
/// </summary>
public class LevelState : LittleMissBehaviour {

	/// <summary>
	/// Added to the caller's delay: FinishWinLevel(1, ...) waits 5 seconds before leaving the
	/// level.
	/// </summary>
	const float FINISH_LEVEL_TIME = 4f;
	const float WIND_FADE_TIME = 2f;
	// how near a branch must come to the last level's first star to touch it
	const float FIRST_STAR_TOUCH_DIST = 0.5f;

	[Header("LEVEL")]
	public bool isCutscene = false;
	public bool isCutsceneSkippable = false;
	public bool isTrailer = false;
	public bool isTeaser = false;
	public bool isMeta = false;
	public bool isGround = true;
	public float groundPosY = -3f;
	public bool showZones = true;
	public int goalFruitScore = 10;
	public int randomSeedOverride = -1;
	public TreeParms treeParmsOverride;
	public Vector2 wind = Vector2.zero;
	public Collider2D[] windVolumes;
	public float badNodePulseRate = 1f;

	[Header("TUTORIALS")]
	public bool isTutorialPlant = false;
	public bool isTutorialPrune = false;
	public bool isTutorialTreenglish = false;
	public float tutorialPlantDelay = 0f;
	public float tutorialPruneDelay = 0f;
	public float tutorialPlantXOffset = 0f;
	public bool autoTutorialPruneOnRightBranch = true;
	public float autoTutorialPruneXOffset = 0f;
	public bool allowTutorialZoom = false;
	public bool forceTutorialZoom = false;
	public SpriteRenderer treenglishTutorialGestureIcon;
	public ParticleSystem treenglishTutorialEffect;

	[Header("CONTROLS")]
	public bool allowTreenglish = true;
	public bool canPlant = true;
	public bool allowSmartCam = true;
	public bool allowManualPanZoom = true;
	public bool allowAspectRatioResizePermanent = false;
	public bool allowAspectRatioResizePreview = false;

	[Header("FLOWERS")]
	public AudioClip[] fruitClips;
	public AudioClip[] fruitBonusClips;
	public AudioClip[] fruitSecretClips;
	public AudioClip fruitBlowClip;
	public bool autoReleasePetals = false;

	[Header("LOOK")]
	public bool darkColorTreenglishEffect = false;
	public SpriteRenderer background;
	public SpriteRenderer noise;

	[HideInInspector] public List<Zone> zones = new List<Zone>();
	[HideInInspector] public CameraController camController;
	[HideInInspector] public StarsScore starsScore;
	/// <summary>
	/// Set once by UpdateFirstStar and never cleared in this class, so the star check stops after
	/// the first touch.
	/// </summary>
	[HideInInspector] public bool postCivTouchedFirstStar = false;
	[HideInInspector] public bool lostLevel = false;

	/// <summary>
	/// One-way here: only WinLevel sets it, which stops the win check from firing a second time.
	/// </summary>
	bool wonLevel;
	float winTime;
	bool finishingLevel;
	/// <summary>
	/// The noise color captured in Awake. FadeInNoise returns to it, and FadeOutNoiseToDefault
	/// fades to the same color with zero alpha.
	/// </summary>
	Color noiseColor;

	public static LevelState Instance { get; private set; }

	void Awake() {
		// Set in Awake so that other scripts' Start methods can already reach the level. If a
		// second LevelState wakes, it overwrites this.
		Instance = this;
		SetupCamController();
		starsScore = FindObjectOfType<StarsScore>();
		if (noise != null) {
			noiseColor = noise.color;
		}
	}

	void Start() {
		if (GameState.Instance.IsPlayingLevel() && Music.Instance != null) {
			int chapter = GameState.Instance.chapterIndex;
			// Restarts the music only when another clip is loaded or playback has stopped. The
			// chapter's music therefore carries on unbroken across levels of the same chapter.
			if (Music.Instance.audio.clip != Music.Instance.chapterClips[chapter] || !Music.Instance.audio.isPlaying) {
				Music.Instance.PlayMusicForChapter(chapter);
			}
		}

		// There is wind only when wind.x is nonzero. The wind sound loops on this object's own
		// audio source.
		if (IsWind() && audio != null) {
			audio.loop = true;
			audio.Play();
		}
	}

	void Update() {
		// Runs before the player check, so a cutscene with no player can still be skipped.
		if (isCutscene && GameGUI.Instance.ShouldSkipCutscene()) {
			GameGUI.Instance.ClearSkipCutscene();
			SkipLevel(GameState.Instance.ShouldDirectBackToMain());
		}

		Player player = GameState.Instance.player;
		if (player == null) {
			return;
		}

		// Checked every frame until the win: with a goal of 10, a score of 10 wins at once.
		// Cutscenes never win this way.
		if (!wonLevel && !isCutscene && GameState.Instance.IsPlayingLevel() && player.fruitScore >= goalFruitScore) {
			WinLevel();
		}

		UpdateLostLevel(player);
		UpdateFirstStar();
	}

	/// <summary>
	/// In the last level, a branch that reaches the first star touches it.
	/// </summary>
	void UpdateFirstStar() {
		if (postCivTouchedFirstStar || starsScore == null || !GameState.Instance.IsLastLevel()) {
			return;
		}

		// The position of star 0 is fetched once per frame and compared in 2D.
		Vector2 star = starsScore.GetStar(0, false).transform.position;
		foreach (Tree tree in GameState.Instance.trees) {
			foreach (TreeBranch branch in tree.GetTreeBranches()) {
				if (branch == null) {
					// The first null branch ends the scan of that tree, and any branches after it
					// are not checked.
					break;
				}
				if (Vector2.Distance(branch.GetEndPos(), star) < FIRST_STAR_TOUCH_DIST) {
					postCivTouchedFirstStar = true;
					return;
				}
			}
		}
	}

	/// <summary>
	/// The level is lost while every planted tree has stopped growing short of the goal, and holds
	/// until a tree grows again.
	/// </summary>
	void UpdateLostLevel(Player player) {
		List<Tree> trees = GameState.Instance.trees;
		if (!lostLevel) {
			// A loss needs a tree to have been planted, a non-empty list, and every entry either
			// null or lost. Destroyed trees therefore count as lost.
			lostLevel = !wonLevel && player.plantedTree && trees.Count > 0 && trees.TrueForAll(t => t == null || t.IsTreeLost());
		} else if (trees.Exists(t => t != null && t.IsPlanted() && !t.IsTreeLost())) {
			lostLevel = false;
		}
	}

	public void SetupCamController() {
		camController = FindObjectOfType<CameraController>();
	}

	/// <summary>
	/// The first planting sets only plantedTree. Every later planting also marks replantedTree.
	/// </summary>
	public void PlantedTree(Player player) {
		if (player.plantedTree) {
			player.replantedTree = true;
		}
		player.plantedTree = true;
	}

	#region win

	void WinLevel() {
		wonLevel = true;
		winTime = Time.time;

		int level = GameState.Instance.levelIndex;
		// The levelIndex >= 0 test comes before HasSecret, so a negative index never reaches it. A
		// secret win also needs a secret score above zero.
		bool secretWin = level >= 0 && GameState.Instance.HasSecret(level) && GameState.Instance.player.secretScore > 0;
		GameGUI.Instance.WinLevel(secretWin);

		foreach (Tree tree in GameState.Instance.trees) {
			if (tree != null) {
				tree.OnWin(0f);
			}
		}

		// Iterates over a copy, so StartWin can change GameState.Instance.fruit without breaking
		// the loop.
		foreach (Fruit f in GameState.Instance.fruit.ToArray()) {
			f.StartWin();
		}

		// Passes false here, while SkipLevel passes true, which is how a won level is told apart
		// from a skipped one in the save.
		GameState.Instance.UpdateLevelState(false);
		if (Music.Instance != null) {
			Music.Instance.infectStinger.WinLevel();
		}
	}

	public bool HasWonLevel() {
		return wonLevel;
	}

	public float GetWinTime() {
		return winTime;
	}

	public bool IsFinishingLevel() {
		return finishingLevel;
	}

	/// <summary>
	/// Blows the flowers to their stars, then moves on to the next level, or to the level select
	/// when bypassPopup.
	/// </summary>
	public void FinishWinLevel(float delay, bool bypassPopup) {
		// FinishWinLevel and SkipLevel share this flag, so whichever is called first wins and
		// every later call does nothing.
		if (finishingLevel) {
			return;
		}
		finishingLevel = true;

		if (starsScore != null) {
			starsScore.ToggleMarkers(true, delay);
		}

		foreach (Fruit f in GameState.Instance.fruit.ToArray()) {
			f.FinishWinLevel();
		}

		camController.CamOutro();
		StartCoroutine(FinishLevel(delay + FINISH_LEVEL_TIME, bypassPopup));
	}

	/// <summary>
	/// Saves the level as skipped and moves on as a win would.
	/// </summary>
	public void SkipLevel(bool bypassPopup) {
		if (finishingLevel) {
			return;
		}
		finishingLevel = true;

		GameState.Instance.UpdateLevelState(true);
		StartCoroutine(FinishLevel(0f, bypassPopup));
	}

	/// <summary>
	/// The GUI is told about the delay before the wait begins. On the bypass path, a one-second
	/// camera fade runs before the level select loads, so leaving takes delay + 1 seconds in all.
	/// </summary>
	IEnumerator FinishLevel(float delay, bool bypassPopup) {
		GameGUI.Instance.FinishLevel(delay);
		yield return new WaitForSeconds(delay);

		if (bypassPopup) {
			CameraController.FadeOutCamera(1f);
			yield return new WaitForSeconds(1f);
			GameState.Instance.LoadLevelSelect(true);
		} else {
			GameState.Instance.NextLevel(true, false, false);
		}
	}

	#endregion

	#region cutscenes

	public void StartCutscene() {
		isCutscene = true;
		GameGUI.Instance.ToggleHUD(false);
	}

	public void StopCutscene() {
		isCutscene = false;
		GameGUI.Instance.ToggleHUD(true);
	}

	/// <summary>
	/// The level select's music fades out as a level is chosen.
	/// </summary>
	public void MainMenuOutro() {
		if (Music.Instance != null) {
			Music.Instance.FadeOut(1f);
		}
	}

	#endregion

	#region camera and background

	/// <summary>
	/// The scale at which a sprite at pos, of the given scale per world unit of its radius,
	/// covers the whole view.
	/// </summary>
	public float GetTransitionScaleUpSize(Vector3 pos, float scalePerUnit) {
		Camera cam = Camera.main;
		Vector2 extents = cam.Extents();
		Vector2 center = cam.transform.position;
		float farthest = 0f;
		for (int x = -1; x <= 1; x += 2) {
			for (int y = -1; y <= 1; y += 2) {
				Vector2 corner = center + new Vector2(x * extents.x, y * extents.y);
				farthest = Mathf.Max(farthest, Vector2.Distance(corner, pos));
			}
		}
		return farthest * scalePerUnit;
	}

	public void UpdateBackgroundSize() {
		if (background != null) {
			Vector3 ratio = CameraController.GetSizeRatio();
			// Stretches the background by the camera's size ratio on x and y, keeps z at 1, and
			// scales the whole by DEFAULT_BG_SIZE.
			background.transform.localScale = new Vector3(ratio.x, ratio.y, 1f) * CameraController.DEFAULT_BG_SIZE;
		}
	}

	public void FadeInNoise(float time) {
		if (noise != null) {
			GameState.Instance.ColorTo(noise.gameObject, noiseColor, time);
		}
	}

	public void FadeOutNoiseToDefault(float time) {
		if (noise != null) {
			GameState.Instance.ColorTo(noise.gameObject, Util.SetAlpha(noiseColor, 0f), time);
		}
	}

	#endregion

	#region treenglish and wind

	public float GetTreenglishFactor() {
		// Treenglish is either fully on or fully off, with no partial factor.
		return allowTreenglish ? 1f : 0f;
	}

	public bool IsWind() {
		// Only the x component counts, so a wind with x at 0 and some y value is treated as no
		// wind.
		return wind.x != 0f;
	}

	public bool IsWindVolumes() {
		return IsWind() && windVolumes != null && windVolumes.Length > 0;
	}

	public void FadeOutWind() {
		// Fades the volume of this object's audio source to 0 over 2 seconds with easeInQuad. It
		// does not stop the source playing.
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", WIND_FADE_TIME));
	}

	#endregion
}
