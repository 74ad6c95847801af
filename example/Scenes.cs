// The stand-in for the scene files: a builder for every scene of GameState's level list and for
// the level select, registered with the host.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>Pointer down and up of the buttons that a scene wires to them, by object name.</summary>
	public static readonly Dictionary<string, (Action down, Action up)> pointerHandlers = new Dictionary<string, (Action, Action)>();

	// Each level's settings: the goal and the hints it asks for.
	static readonly Dictionary<string, Action<LevelState>> levelSettings = new Dictionary<string, Action<LevelState>>
	{
		["Intro"] = l => { l.goalFruitScore = 3; l.isTutorialPlant = true; l.allowTreenglish = false; },
		["Level01"] = l => { l.goalFruitScore = 5; l.isTutorialPrune = true; l.tutorialPruneDelay = 4; },
		["Level02"] = l => { l.goalFruitScore = 6; l.isTutorialTreenglish = true; },
	};

	public static void Register()
	{
		Host.RegisterScene(GameState.LEVEL_SELECT, LevelSelect);
		foreach (var level in GameState.LEVELS)
		{
			string name = level.scene;
			Host.RegisterScene(name, () => GroundLevel(name));
		}
	}

	/// <summary>GameState and Music, made with the first scene and kept across the others.</summary>
	static void Persistent()
	{
		if (GameState.Instance != null) return;
		var gameState = new GameObject("GameState").AddComponent<GameState>();
		gameState.perChapterTreeParms = Assets.treeParms;
		gameState.diffusion = gameState.gameObject.AddComponent<Diffusion>();

		var music = new GameObject("Music").AddComponent<Music>();
		music.gameObject.AddComponent<AudioSource>().volume = 0.8f;
		music.chapterClips = new AudioClip[Assets.CHAPTERS];
		music.chapterVolumes = new float[Assets.CHAPTERS];
		for (int i = 0; i < Assets.CHAPTERS; i++)
		{
			music.chapterClips[i] = new AudioClip("Chapter" + i + "Music", 120);
			music.chapterVolumes[i] = 0.8f;
		}
		Placeholders.Fill(music);
	}

	/// <summary>What every scene holds: the persistent objects, level state, camera, input, GUI and player.</summary>
	static LevelState Common(Action<LevelState> settings)
	{
		Persistent();
		var levelState = new GameObject("LevelState").AddComponent<LevelState>();
		levelState.gameObject.AddComponent<AudioSource>();
		settings?.Invoke(levelState);
		Placeholders.Fill(levelState);

		var cam = new GameObject("Main Camera") { tag = "MainCamera" };
		cam.transform.position = new Vector3(0, 0, CameraController.DEFAULT_Z);
		cam.AddComponent<Camera>().orthographicSize = CameraController.GetDefaultSize();
		cam.AddComponent<CameraController>();

		new GameObject("EventSystem").AddComponent<EventSystem>();
		new GameObject("EasyTouch").AddComponent<EasyTouch>();
		GUI();

		var player = new GameObject("Player").AddComponent<Player>();
		player.gameObject.AddComponent<AudioSource>();
		player.playerSwipePrefab = Assets.playerSwipe;
		player.treePrefab = Assets.tree;
		player.seedPrefab = Assets.seed;
		player.pingPrefab = Assets.attractPing;
		player.zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);
		return levelState;
	}

	static void GUI()
	{
		var gui = new GameObject("GameGUI").AddComponent<GameGUI>();
		gui.gameObject.AddComponent<AudioSource>();
		gui.treenglishEffectPrefab = Assets.Prefab<ParticleSystem>("TreenglishEffect");
		gui.swipeIconPrefab = Assets.Prefab<SpriteRenderer>("SwipeIcon").gameObject;
		Assets.Child<Transform>(gui.treenglishEffectPrefab, "WindZone");
		Placeholders.Fill(gui);

		gui.pulseRect.gameObject.AddComponent<Image>();

		// The groups hold their elements as the scene's canvas would; all but the HUD start hidden.
		Into(gui.inGameGroup, gui.nextButton, gui.prevButton, gui.cameraButton, gui.menuButton, gui.skipIconGroup);
		Into(gui.skipIconGroup, gui.skipIcon);
		Into(gui.menuGroup, gui.menuResumeButton, gui.menuCameraButton, gui.menuExitButton, gui.menuBar, gui.menuLevelText);
		Into(gui.camMenuGroup, gui.camMenuResumeButton, gui.camMenuCameraButton, gui.camMenuShareButton, gui.camMenuScreenshotResumeButton, gui.camMenuPinchZoomText);
		Into(gui.winGroup, gui.winButton, gui.winVignetteImage, gui.winImage, gui.pulseRect);
		Into(gui.pinchZoomGroup, gui.pinchZoomText);
		Into(gui.popupMessageGroup, gui.popupMessageText);
		Into(gui.cutsceneGroup, gui.skipCutsceneIcon);
		foreach (CanvasGroup group in new[] { gui.skipIconGroup, gui.menuGroup, gui.camMenuGroup, gui.winGroup, gui.demoWinLogoGroup, gui.screenFadeGroup,
			gui.cutsceneGroup, gui.loadingScreenGroup, gui.pinchZoomGroup, gui.signInScreenGroup, gui.windowsSignInScreenGroup, gui.popupMessageGroup })
		{
			group.alpha = 0;
			group.gameObject.SetActive(false);
		}
		foreach (Text text in new[] { gui.levelText, gui.messageText })
		{
			text.GetComponent<CanvasGroup>().alpha = 0;
			text.enabled = false;
		}

		Wire(gui.menuButton, gui.Menu);
		Wire(gui.menuResumeButton, gui.Menu_Resume);
		Wire(gui.menuExitButton, gui.Menu_Exit);
		Wire(gui.menuCameraButton, gui.CamMenu);
		Wire(gui.cameraButton, gui.CamMenu);
		Wire(gui.camMenuResumeButton, gui.CamMenu_Resume);
		Wire(gui.camMenuScreenshotResumeButton, gui.CamMenu_Resume);
		Wire(gui.camMenuCameraButton, gui.CamMenu_TakeScreenshot);
		Wire(gui.winButton, gui.FinishWinLevel);
		pointerHandlers[gui.prevButton.name] = (gui.PrevLevelHold, gui.PrevLevelCommit);
		pointerHandlers[gui.nextButton.name] = (gui.NextLevelHold, gui.NextLevelCommit);
	}

	static void Into(Component group, params Component[] items)
	{
		foreach (Component item in items) item.transform.SetParent(group.transform, false);
	}

	static void Wire(Button button, Action handler) => button.onClick.AddListener(() => handler());

	static void LevelSelect()
	{
		LevelState levelState = Common(l => { l.showZones = false; l.allowSmartCam = false; });
	}

	/// <summary>A level on the ground: one zone to plant in and the goal's stars.</summary>
	static void GroundLevel(string name)
	{
		levelSettings.TryGetValue(name, out Action<LevelState> settings);
		LevelState level = Common(settings);

		var zone = new GameObject("Zone").AddComponent<Zone>();
		zone.transform.position = new Vector3(0, level.groundPosY, 0);
		BoxCollider2D soil = zone.gameObject.AddComponent<BoxCollider2D>();
		soil.size = new Vector2(6, 2);
		soil.offset = new Vector2(0, -1);
		zone.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(6, 2);

		Stars(level.goalFruitScore, GameState.LEVELS[Array.FindIndex(GameState.LEVELS, l => l.scene == name)].secret);
	}

	/// <summary>The goal's stars in a row across the sky, and a secret one above them.</summary>
	static void Stars(int goal, bool secret)
	{
		var score = new GameObject("StarsScore").AddComponent<StarsScore>();
		for (int i = 0; i < goal + (secret ? 1 : 0); i++)
		{
			Star star = Assets.Child<Star>(score, i < goal ? "Star" + i : "SecretStar");
			star.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(0.3f, 0.3f);
			star.isSecret = i == goal;
			star.transform.position = star.isSecret ? new Vector3(0, 4.5f, 0) : new Vector3(-2.5f + 5f * i / Math.Max(1, goal - 1), 3.5f, 0);
		}
	}
}
