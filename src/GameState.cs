using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The one persistent game object: the level list, the player's progress and the objects of the
/// loaded level. A second instance destroys itself in Awake.
/// </summary>
public class GameState : LittleMissBehaviour {

	public const string LEVEL_SELECT = "LevelSelect";
	const string SAVE_KEY = "saveData";
	const float LEVEL_FADE_TIME = 1f;

	// The level scenes in order, with their chapter and whether they hold a secret flower.
	public static readonly (string scene, int chapter, bool secret)[] LEVELS = {
		("Intro", 0, false),
		("Level01", 0, false),
		("Level02", 0, true),
		("Level03", 1, false),
		("Level04", 1, false),
		("Level05", 2, true),
		("Level06", 2, false),
		("Attract00", 3, false),
		("Attract21", 3, true),
		("Meta01", 4, false),
		("CivEnding", 4, false),
	};

	// energy kept per chapter; a branch in shadow keeps less
	static readonly float[] CHAPTER_ENERGY = { 1f, 0.95f, 0.9f, 0.85f, 0.8f };
	const float SHADOW_ENERGY = 0.6f;

	public static bool DEMO_MODE = false;
	public static bool DEBUG_MODE = false;
	public static bool debugScore = false;
	public static bool debugCollision = false;
	public static bool firstTimePruned = false;
	public static bool firstTimeDragged = false;
	public static bool showTitle = true;
	public static bool showConstellation = false;
	public static bool skipIntroTransition = false;
	public static bool isRestart = false;
	public static bool allowSkipIntroLevel = false;
	public static int flowerSoundVariant = 0;
	public static int numTimesUsedManualCam = 0;

	public TreeParms[] perChapterTreeParms;
	public Diffusion diffusion;

	[HideInInspector] public int levelIndex = -1;
	[HideInInspector] public int activeLevelIndex = -1;
	[HideInInspector] public int chapterIndex = 0;
	[HideInInspector] public int lastChapterIndex = 0;
	[HideInInspector] public bool justSignedInToIntro = false;
	[HideInInspector] public SaveData saveData;

	// objects of the loaded level, filled by their scripts
	[HideInInspector] public List<Tree> trees = new List<Tree>();
	[HideInInspector] public List<TreeNode> treeNodes = new List<TreeNode>();
	[HideInInspector] public List<Obstacle> obstacles = new List<Obstacle>();
	[HideInInspector] public List<BadNode> badNodes = new List<BadNode>();
	[HideInInspector] public List<AttractNode> attractNodes = new List<AttractNode>();
	[HideInInspector] public List<Fruit> fruit = new List<Fruit>();
	[HideInInspector] public Tree activeTree;
	[HideInInspector] public Tree whiteTree;

	string previousScene = "";
	Bounds cachedTotalTreeBounds;
	Dictionary<GameObject, IEnumerator> colorLerps = new Dictionary<GameObject, IEnumerator>();

	public static GameState Instance { get; private set; }

	public Player player {
		get { return Player.Instance; }
	}

	void Awake() {
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);

		saveData = PlayerPrefsSerializer.Load<SaveData>(SAVE_KEY);
		if (saveData == null) {
			saveData = new SaveData(LEVELS.Length);
		}

		SetLevel(LoadedIndex());
	}

	int LoadedIndex() {
		return Array.FindIndex(LEVELS, l => l.scene == PruneUtil.StripLevelName(Util.LoadedLevelName()));
	}

	void SetLevel(int index) {
		levelIndex = index;
		if (index >= 0) {
			activeLevelIndex = index;
			chapterIndex = LEVELS[index].chapter;
		}
	}

	void Load(string scene) {
		previousScene = Util.LoadedLevelName();
		trees.Clear();
		treeNodes.Clear();
		obstacles.Clear();
		badNodes.Clear();
		attractNodes.Clear();
		fruit.Clear();
		activeTree = whiteTree = null;
		Time.timeScale = 1f;
		SceneManager.LoadScene(scene);
	}

	#region navigation

	/// <summary>
	/// Loading the loaded level again, or choosing in the level select the level last played and
	/// left unfinished, is a restart.
	/// </summary>
	public void LoadLevel(int index, bool _skipIntroTransition) {
		skipIntroTransition = _skipIntroTransition;
		isRestart = index == LoadedIndex() || (Util.LoadedLevelName() == LEVEL_SELECT && index == activeLevelIndex && !IsLevelCompleted(index));
		showTitle = false;
		SetLevel(index);
		Load(LEVELS[index].scene);
	}

	/// <summary>
	/// With fade the camera fades out first; with mustBeUnlocked nothing happens while the next
	/// level is locked.
	/// </summary>
	public void NextLevel(bool fade, bool mustBeUnlocked, bool _skipIntroTransition) {
		int next = LoadedIndex() + 1;
		if (next >= LEVELS.Length || (mustBeUnlocked && saveData.levelStates[next] == LEVEL_STATE.LOCKED)) {
			return;
		}

		StartCoroutine(LoadLevelAfterFade(next, fade, _skipIntroTransition));
	}

	public void PrevLevel(bool fade) {
		int prev = LoadedIndex() - 1;
		if (prev < 0) {
			return;
		}

		StartCoroutine(LoadLevelAfterFade(prev, fade, false));
	}

	IEnumerator LoadLevelAfterFade(int index, bool fade, bool _skipIntroTransition) {
		if (fade) {
			CameraController.FadeOutCamera(LEVEL_FADE_TIME);
			yield return new WaitForSeconds(LEVEL_FADE_TIME);
		}

		LoadLevel(index, _skipIntroTransition);
	}

	/// <summary>
	/// Coming from a level, the level select opens on that level's chapter.
	/// </summary>
	public void LoadLevelSelect(bool fromLevel = false) {
		if (fromLevel) {
			lastChapterIndex = chapterIndex;
		}

		levelIndex = -1;
		isRestart = false;
		Load(LEVEL_SELECT);
	}

	/// <summary>
	/// Steps the shown level index through the unlocked levels, stopping at the ends of the list.
	/// </summary>
	public void CycleLevelIndex(int amt) {
		if (CanCycleLevel(amt)) {
			levelIndex += amt;
		}
	}

	public bool CanCycleLevel(int amt) {
		int index = levelIndex + amt;
		return index >= 0 && index < LEVELS.Length && saveData.levelStates[index] != LEVEL_STATE.LOCKED;
	}

	#endregion

	#region progress

	/// <summary>
	/// Saves the loaded level as completed, or as skipped when it was not completed before, and
	/// unlocks the next one.
	/// </summary>
	public void UpdateLevelState(bool skipped) {
		int index = LoadedIndex();
		if (index < 0) {
			return;
		}

		if (!skipped) {
			saveData.levelStates[index] = LEVEL_STATE.COMPLETED;
		} else if (saveData.levelStates[index] != LEVEL_STATE.COMPLETED) {
			saveData.levelStates[index] = LEVEL_STATE.SKIPPED;
		}

		if (player != null && player.secretScore > 0 && HasSecret(index)) {
			saveData.foundSecrets[index] = true;
		}

		if (index + 1 < LEVELS.Length) {
			if (saveData.levelStates[index + 1] == LEVEL_STATE.LOCKED) {
				saveData.levelStates[index + 1] = LEVEL_STATE.UNLOCKED;
			}
		} else if (!skipped) {
			saveData.finishedGame = true;
		}

		PlayerPrefsSerializer.Save(SAVE_KEY, saveData);
	}

	#endregion

	#region questions

	public bool IsFirstLevel() {
		return LoadedIndex() == 0;
	}

	public bool IsLastLevel() {
		return LoadedIndex() == LEVELS.Length - 1;
	}

	public bool IsLevelMainMenu() {
		return Util.LoadedLevelName() == LEVEL_SELECT;
	}

	/// <summary>
	/// Any scene but the level select is played, numbered level or not.
	/// </summary>
	public bool IsPlayingLevel() {
		return !IsLevelMainMenu();
	}

	public bool IsActiveLevelIndex(int index) {
		return index == activeLevelIndex;
	}

	/// <summary>
	/// An index of -1 asks about the loaded level.
	/// </summary>
	public bool IsLevelCompleted(int index) {
		if (index < 0) {
			index = LoadedIndex();
		}
		return index >= 0 && saveData.levelStates[index] == LEVEL_STATE.COMPLETED;
	}

	public bool HasSecret(int index) {
		return LEVELS[index].secret;
	}

	public bool HasFoundSecret(int index) {
		return saveData.foundSecrets[index];
	}

	public bool HasFinishedGame() {
		return saveData.finishedGame;
	}

	public bool CameFromLastLevel() {
		return previousScene == LEVELS[LEVELS.Length - 1].scene;
	}

	/// <summary>
	/// A level that is restarted before it was ever completed offers to be skipped.
	/// </summary>
	public bool ShouldShowSkip() {
		return isRestart && IsPlayingLevel() && !IsFirstLevel() && !IsLevelCompleted(-1);
	}

	/// <summary>
	/// After the last level of a chapter, or the last level of all, the win leads back to the
	/// level select.
	/// </summary>
	public bool ShouldDirectBackToMain() {
		int index = LoadedIndex();
		return index < 0 || index == LEVELS.Length - 1 || LEVELS[index + 1].chapter != LEVELS[index].chapter;
	}

	public int GetChapter(int index) {
		return LEVELS[index].chapter;
	}

	public string GetLevelText(int index) {
		return (index + 1).ToString();
	}

	public bool IsWidescreen() {
		return Screen.width > Screen.height;
	}

	/// <summary>
	/// Hazards rest while the game is paused.
	/// </summary>
	public bool ShouldSleep() {
		return Time.timeScale == 0f;
	}

	public bool TreesInfected() {
		foreach (Tree tree in trees) {
			if (tree != null && tree.IsInfected()) {
				return true;
			}
		}
		return false;
	}

	public float GetChapterEnergyDecay(bool inShadow) {
		return CHAPTER_ENERGY[chapterIndex] * (inShadow ? SHADOW_ENERGY : 1f);
	}

	/// <summary>
	/// The camera bounds of all trees together; zero sized when there is no tree.
	/// </summary>
	public Bounds GetTotalTreeBounds() {
		Bounds total = new Bounds();
		bool first = true;
		foreach (Tree tree in trees) {
			if (tree == null) {
				continue;
			}
			if (first) {
				total = tree.GetCamBounds();
				first = false;
			} else {
				total.Encapsulate(tree.GetCamBounds());
			}
		}

		cachedTotalTreeBounds = total;
		return total;
	}

	public Bounds GetCachedTotalTreeBounds() {
		return cachedTotalTreeBounds;
	}

	#endregion

	#region colours

	public void ColorTo(GameObject obj, Color color, float time) {
		StartColorLerp(obj, GetColor(obj), color, time);
	}

	/// <summary>
	/// Sets the colour at once and lerps back to the one the object had.
	/// </summary>
	public void ColorFrom(GameObject obj, Color color, float time) {
		Color to = GetColor(obj);
		SetColor(obj, color);
		StartColorLerp(obj, color, to, time);
	}

	public void StopColorLerp(GameObject obj) {
		IEnumerator lerp;
		if (colorLerps.TryGetValue(obj, out lerp)) {
			StopCoroutine(lerp);
			colorLerps.Remove(obj);
		}
	}

	void StartColorLerp(GameObject obj, Color from, Color to, float time) {
		StopColorLerp(obj);
		IEnumerator lerp = ColorLerp(obj, from, to, time);
		colorLerps[obj] = lerp;
		StartCoroutine(lerp);
	}

	IEnumerator ColorLerp(GameObject obj, Color from, Color to, float time) {
		for (float t = 0; t < time; t += Time.deltaTime) {
			if (obj == null) {
				yield break;
			}
			SetColor(obj, Color.Lerp(from, to, t / time));
			yield return null;
		}

		if (obj != null) {
			SetColor(obj, to);
			colorLerps.Remove(obj);
		}
	}

	static Color GetColor(GameObject obj) {
		SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
		if (sprite != null) {
			return sprite.color;
		}
		Graphic graphic = obj.GetComponent<Graphic>();
		if (graphic != null) {
			return graphic.color;
		}
		TextMesh textMesh = obj.GetComponent<TextMesh>();
		return textMesh != null ? textMesh.color : Color.white;
	}

	static void SetColor(GameObject obj, Color color) {
		SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
		Graphic graphic = obj.GetComponent<Graphic>();
		TextMesh textMesh = obj.GetComponent<TextMesh>();
		if (sprite != null) {
			sprite.color = color;
		} else if (graphic != null) {
			graphic.color = color;
		} else if (textMesh != null) {
			textMesh.color = color;
		}
	}

	#endregion

	#region modes and services

	/// <summary>
	/// Clears the screen of the HUD and the goal markers for recording.
	/// </summary>
	public void TrailerMode() {
		GameGUI.Instance.ToggleHUD(false);
		if (LevelState.Instance.starsScore != null) {
			LevelState.Instance.starsScore.ToggleMarkers(false);
		}
	}

	public void DebugLevelNames() {
		GameGUI.Instance.ShowMessage(Util.LoadedLevelName(), 2f);
	}

	/// <summary>
	/// Sharing a picture of the white tree unlocks its achievement.
	/// </summary>
	public void CheckWhiteWhale() {
		if (whiteTree != null && whiteTree.gameObject.activeInHierarchy) {
			UnlockAchievement("WhiteWhale");
		}
	}

	public void Android_ConfirmQuitGame() {
		Application.Quit();
	}

	public void GooglePlay_SignIn() {
		Social.localUser.Authenticate(null);
	}

	public void GooglePlay_SignOut() {
		Social.localUser.SignOut();
	}

	public void GooglePlay_UnlockAchievement_TallTree() {
		UnlockAchievement("TallTree");
	}

	public void GooglePlay_UnlockAchievement_RiseAndShine(bool showPopup) {
		UnlockAchievement("RiseAndShine");
		if (showPopup) {
			GameGUI.Instance.ShowPopupMessage("Rise and Shine");
		}
	}

	void UnlockAchievement(string id) {
		if (Social.localUser.authenticated) {
			Social.ReportProgress(id, 100.0, null);
		}
	}

	#endregion
}
