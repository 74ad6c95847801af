// The stand-in for the scene files: a builder for every scene of GameState's level list and for
// the level select, registered with the host.
using System;
using System.Collections.Generic;
using System.Linq;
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
		["Level06"] = l => { l.forceTutorialZoom = true; },
		["Level04"] = l => { l.wind = new Vector2(10, 0); },
		["Meta01"] = l => { l.isMeta = true; l.showZones = false; l.allowTreenglish = false; },
	};

	// The hazards and level objects each level holds, beside its zone.
	static readonly Dictionary<string, Action<LevelState>> levelObjects = new Dictionary<string, Action<LevelState>>
	{
		["Level02"] = l => { CameraMarkers(); Lever(); },
		["Level03"] = l => { Rock(new Vector3(1.2f, -0.5f, 0)); Ledge(new Vector3(-1.5f, 0, 0)); Wire(new Vector3(0, 2.5f, 0)); },
		["Level04"] = l => { Zone(1, new Vector3(3.5f, l.groundPosY, 0), 2, true); l.windVolumes = new Collider2D[] { WindVolume() }; },
		["Level05"] = l => BadNode(new Vector3(-1, 0.5f, 0)),
		["Level06"] = l => GodRay(new Vector3(1, 1, 0)),
		["Attract00"] = l => { AttractNode(new Vector3(2, 0, 0), false); TapIcon(l); },
		["Attract21"] = l => AttractNode(new Vector3(-1.2f, 1, 0), true),
	};

	public static void Register()
	{
		Host.RegisterScene(GameState.LEVEL_SELECT, LevelSelect);
		foreach (var level in GameState.LEVELS)
		{
			string name = level.scene;
			Host.RegisterScene(name, () => GroundLevel(name));
		}
		Host.RegisterScene("CivEnding", CivEnding);
		Host.RegisterScene("Teaser", Teaser);
		Host.RegisterScene("Trailer", Trailer);
		Host.RegisterScene("Trailer_TimeLapse", TrailerTimeLapse);
		Host.RegisterScene("Trailer_TimeLapseIntro", TrailerTimeLapseIntro);
		Host.RegisterScene("Cutscene20_Demo", Cutscene20Demo);
		Host.RegisterScene("PromoGIF", PromoGIF);
		Host.RegisterScene("Splines", Splines);
		Host.RegisterScene("ScreenshotMovie", ScreenshotMovie);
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
		Assets.tree.onPruned.targets.Clear();
		var levelState = new GameObject("LevelState").AddComponent<LevelState>();
		levelState.gameObject.AddComponent<AudioSource>();
		settings?.Invoke(levelState);
		Placeholders.Fill(levelState);
		levelState.noise.gameObject.AddComponent<ScaleWithCamera>();
		// the treenglish hint's hand sways from side to side while the hint shows
		iTweenEvent sway = levelState.treenglishTutorialGestureIcon.gameObject.AddComponent<iTweenEvent>();
		sway.type = "MoveBy";
		sway.values = iTween.Hash("x", 1f, "time", 1f, "easetype", "easeInOutSine", "looptype", "pingPong");
		sway.playAutomatically = false;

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

		gui.secretWinColor = new Color(0.4f, 0.6f, 1);
		gui.pulseRect.gameObject.AddComponent<Image>();
		gui.gestureIcon.gameObject.SetActive(false);
		gui.gestureGlowIcon.gameObject.SetActive(false);

		// The menu bar runs across the top of the screen, in screen pixels as an overlay canvas has it.
		gui.menuBar.sizeDelta = new Vector2(UnityEngine.Screen.width, 200);
		gui.menuBar.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height - 100, 0);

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

	/// <summary>
	/// The level select: a chapter every six units, holding its turning planet and its level buttons
	/// in a row across it, from 0.84 left of its centre to 0.56 right, where the buttons' fade-in
	/// looks for them.
	/// </summary>
	static void LevelSelect()
	{
		Common(l => { l.showZones = false; l.allowSmartCam = false; });
		new GameObject("MainGUI").AddComponent<MainGUI>();
		var planets = new GameObject("ChapterPlanet").AddComponent<ChapterPlanet>();
		planets.chapters = new Transform[Assets.CHAPTERS];
		for (int c = 0; c < Assets.CHAPTERS; c++)
		{
			Transform chapter = new GameObject("Chapter" + c).transform;
			chapter.position = new Vector3(PLANET_X[c], 0, 0);
			Rotator planet = Thing<Rotator>("Planet", chapter.position, 4);
			planet.transform.SetParent(chapter);
			planet.axis = Vector3.forward;
			planet.revolutionTime = 60;
			planets.chapters[c] = planet.transform;
			int[] levels = Enumerable.Range(0, GameState.LEVELS.Length).Where(i => GameState.LEVELS[i].chapter == c).ToArray();
			for (int k = 0; k < levels.Length; k++)
				PlanetButton(levels[k], chapter, -0.84f + 1.4f * k / Math.Max(1, levels.Length - 1));
		}
	}

	public static readonly float[] PLANET_X = { -12, -6, 0, 6, 12 };

	static void PlanetButton(int level, Transform chapter, float x)
	{
		ButtonChapterPlanet button = Thing<ButtonChapterPlanet>("Planet" + level, chapter.position + Vector3.right * x, 0.8f);
		button.transform.SetParent(chapter);
		button.gameObject.AddComponent<CircleCollider2D>().radius = 0.4f;
		button.levelIndex = level;
		button.highlightColor = new Color(1, 1, 0.6f);
		button.completedColor = new Color(0.6f, 1, 0.6f);
		button.transitionColor = new Color(0.2f, 0.2f, 0.2f);
		button.lockedColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);
		button.secretColor = new Color(0.4f, 0.6f, 1);
		Placeholders.Fill(button);
		button.starSprite.gameObject.SetActive(false);
	}

	/// <summary>A level on the ground: one zone to plant in, the level's objects and the goal's stars; a meta level has tree nodes instead.</summary>
	static void GroundLevel(string name)
	{
		levelSettings.TryGetValue(name, out Action<LevelState> settings);
		LevelState level = Common(settings);

		if (level.isMeta) MetaNodes();
		else Zone(0, new Vector3(0, level.groundPosY, 0), 6, false);
		if (levelObjects.TryGetValue(name, out Action<LevelState> objects)) objects(level);

		Stars(level.goalFruitScore, GameState.LEVELS[Array.FindIndex(GameState.LEVELS, l => l.scene == name)].secret);
	}

	/// <summary>The drag hint's hand, hidden until the hint shows it.</summary>
	static void TapIcon(LevelState level)
	{
		SpriteRenderer icon = Assets.Child<SpriteRenderer>(level, "TapIcon");
		icon.transform.position = new Vector3(2, -0.5f, 0);
		icon.color = Color.clear;
	}

	/// <summary>A lever that pruning the tree switches on, turning on the camera's focus point.</summary>
	static void Lever()
	{
		Switch lever = Thing<Switch>("Lever", new Vector3(-2.5f, -2.5f, 0), 0.5f);
		lever.lever = new GameObject("Handle").transform;
		lever.lever.SetParent(lever.transform, false);
		GameObject focus = GameObject.Find("CameraFocusPoint");
		focus.GetComponent<CameraFocusPoint>().isActive = false;
		lever.onOn.targets.Add(new Signal.Target { gameObject = focus, method = "TurnOn" });
		lever.onOff.targets.Add(new Signal.Target { gameObject = focus, method = "TurnOff" });
		Assets.tree.onPruned.targets.Add(new Signal.Target { gameObject = lever.gameObject, method = "On" });
	}

	/// <summary>The camera's intro starts high above the zone and its outro ends wide on the sky; a focus point marks the crown.</summary>
	static void CameraMarkers()
	{
		Thing<CameraStart>("CameraStart", new Vector3(0, 3, 0), 1).transform.localScale = Vector3.one * 2f;
		Thing<CameraEnd>("CameraEnd", new Vector3(0, 2, 0), 1).transform.localScale = Vector3.one * 5.4f;
		Thing<CameraFocusPoint>("CameraFocusPoint", new Vector3(0, 1, 0), 1);
	}

	static Zone Zone(int id, Vector3 position, float width, bool autoGrowDormant)
	{
		var zone = new GameObject("Zone" + id).AddComponent<Zone>();
		zone.id = id;
		zone.autoGrow = zone.dormant = autoGrowDormant;
		zone.transform.position = position;
		BoxCollider2D soil = zone.gameObject.AddComponent<BoxCollider2D>();
		soil.size = new Vector2(width, 2);
		soil.offset = new Vector2(0, -1);
		zone.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(width, 2);
		return zone;
	}

	/// <summary>An object with a sprite of that size and a collider of the given kind.</summary>
	static T Thing<T>(string name, Vector3 position, float size) where T : Component
	{
		var go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<SpriteRenderer>().sprite = new Sprite(size, size);
		go.AddComponent<AudioSource>();
		return go.AddComponent<T>();
	}

	/// <summary>A draggable rock that drops into place as the level starts, breaks the branches it touches and bends the ones near it.</summary>
	static void Rock(Vector3 position)
	{
		Transform anchor = new GameObject("RockAnchor").transform;
		anchor.position = position + Vector3.down * 7.5f;
		Obstacle rock = Thing<Obstacle>("Rock", position, 1);
		rock.transform.SetParent(anchor);
		rock.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
		rock.repelBufferDist = 0.75f;
		rock.isDynamic = true;
		rock.gameObject.AddComponent<RockNode>();
		RockNodeEntrance entrance = rock.gameObject.AddComponent<RockNodeEntrance>();
		entrance.shadow = Assets.Child<SpriteRenderer>(anchor, "RockShadow");
		entrance.shadow.transform.position = position + Vector3.down * 0.5f;
	}

	/// <summary>A ledge that branches reflect off.</summary>
	static void Ledge(Vector3 position)
	{
		Obstacle ledge = Thing<Obstacle>("Ledge", position, 1);
		ledge.type = SHAPE.RECT;
		ledge.reflectOnContact = true;
		ledge.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 0.3f);
	}

	/// <summary>A wire across the sky that breaks branches on contact and strongly repels those near it.</summary>
	static void Wire(Vector3 position)
	{
		Obstacle wire = Thing<Obstacle>("Wire", position, 1);
		wire.type = SHAPE.LINE;
		wire.strongRepel = true;
		wire.repelBufferDist = 0.5f;
		wire.gameObject.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-1.5f, 0), new Vector2(1.5f, 0) };
	}

	static Collider2D WindVolume()
	{
		var volume = new GameObject("WindVolume").AddComponent<BoxCollider2D>();
		volume.transform.position = new Vector3(2.5f, 1, 0);
		volume.size = new Vector2(5, 10);
		return volume;
	}

	/// <summary>A pulsing bad node that infects branches, pausing while the level's planet scales in.</summary>
	static void BadNode(Vector3 position)
	{
		BadNode node = Thing<BadNode>("BadNode", position, 1);
		node.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
		node.spriteOverride = Assets.Child<SpriteRenderer>(node, "Red");
		node.transitionScript = Thing<LevelTransitionScale>("Planet", new Vector3(0, -3, 0), 8);
	}

	static void GodRay(Vector3 position)
	{
		GodRay ray = Thing<GodRay>("GodRay", position, 1);
		ray.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 6);
		Placeholders.Fill(ray);
	}

	/// <summary>An attract node to drag, pulling the branches in its radius; a saw blade cuts them.</summary>
	static void AttractNode(Vector3 position, bool sawBlade)
	{
		AttractNode node = Thing<AttractNode>(sawBlade ? "SawBlade" : "AttractNode", position, 5);
		node.gameObject.AddComponent<CircleCollider2D>().radius = 2.5f;
		node.isSawBlade = sawBlade;
		node.nubs = new[] { Assets.Child<SpriteRenderer>(node, "Nub0"), Assets.Child<SpriteRenderer>(node, "Nub1") };
		Placeholders.Fill(node);
	}

	/// <summary>The meta level's tree nodes: a home node to plant in and one to discover above it.</summary>
	static void MetaNodes()
	{
		new GameObject("Meta").AddComponent<Meta>();
		for (int i = 0; i < 2; i++)
		{
			TreeNode node = Thing<TreeNode>("TreeNode" + i, new Vector3(0, i == 0 ? -2 : 2.5f, 0), 8);
			node.transform.localScale = Vector3.one * 0.25f;
			node.gameObject.AddComponent<CircleCollider2D>().radius = 4;
			node.obstacle = node.gameObject.AddComponent<Obstacle>();
			node.obstacle.breakOnContact = node.obstacle.shouldAvoid = false;
			node.meta = true;
			node.initialHome = i == 0;
			node.isDraggable = false;
			Placeholders.Fill(node);
		}
	}

	/// <summary>A time lapse of a few frames.</summary>
	static TimeLapse TimeLapse(Component parent)
	{
		TimeLapse timeLapse = Assets.Child<TimeLapse>(parent, "TimeLapse");
		for (int i = 0; i < 3; i++) Assets.Child<SpriteRenderer>(timeLapse, "Frame" + i).gameObject.SetActive(false);
		return timeLapse;
	}

	/// <summary>The last level: the time lapse of the city, then its tree growing up to the first star and on to the top, and the credits.</summary>
	static void CivEnding()
	{
		LevelState level = Common(l => { l.goalFruitScore = 999; l.treeParmsOverride = Assets.tallTree; });
		var score = new GameObject("StarsScore").AddComponent<StarsScore>();
		Star firstStar = Assets.Child<Star>(score, "FirstStar");
		firstStar.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(0.3f, 0.3f);
		firstStar.transform.localPosition = new Vector3(0, 0.5f, 0);

		PostCiv civ = Thing<PostCiv>("PostCiv", Vector3.zero, 1);
		civ.timeLapseGroup = new GameObject("TimeLapseGroup");
		civ.timeLapse = TimeLapse(civ.timeLapseGroup.transform);
		civ.firstStar = firstStar.gameObject;
		civ.firstStarFocusPoint = Thing<CameraFocusPoint>("FirstStarFocusPoint", new Vector3(0, 3.5f, 0), 1);
		civ.firstStarFocusPoint.isActive = false;
		civ.tree = Thing<Tree>("CivTree", new Vector3(0, level.groundPosY, 0), 1);
		civ.tree.parms = Assets.tallTree;
		civ.tree.forceAutogrow = true;
		Placeholders.Fill(civ.tree);
		civ.tree.gameObject.SetActive(false);
		civ.backupZone = Zone(0, new Vector3(0, level.groundPosY, 0), 6, false);
		civ.backupZone.gameObject.SetActive(false);
		civ.endCredits = Thing<EndCredits>("EndCredits", new Vector3(0, -5, 0), 1);
		GUIText credits = Assets.Child<GUIText>(civ.endCredits, "CreditsText");
		credits.text = "<b>Thanks for playing</b>";
		credits.gameObject.AddComponent<TextShadow>();
		TextURL link = Assets.Child<TextURL>(civ.endCredits, "Website");
		link.url = "https://example.org/";
		link.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3, 0.5f);
		link.underline = Assets.Child<GUIText>(link, "Underline");
		link.underline.enabled = false;
		civ.endCredits.gameObject.SetActive(false);
		Placeholders.Fill(civ);
	}

	/// <summary>The teaser: two shots, the second running the whole timed sequence to the quit.</summary>
	static void Teaser()
	{
		Common(l => { l.isTeaser = l.isCutscene = true; l.goalFruitScore = 999; });
		Stars(3, false);
		Teaser teaser = Thing<Teaser>("Teaser", Vector3.zero, 1);
		teaser.shots = new[] { new GameObject("Shot0"), new GameObject("Shot1") };
		teaser.shots[1].SetActive(false);
		teaser.timeLapse = TimeLapse(teaser);
		teaser.zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);
		teaser.swipeLeft = SplineSwipe("SwipeLeft", -1, -1);
		teaser.swipeRight = SplineSwipe("SwipeRight", 1, -1);
		teaser.swipeLeft.gameObject.SetActive(false);
		teaser.swipeRight.gameObject.SetActive(false);
		teaser.badIntroSound = Thing<BadIntroSound>("BadIntroSound", Vector3.zero, 1);
		teaser.badIntroSound.gameObject.SetActive(false);
		Placeholders.Fill(teaser);
		teaser.websiteGroup.alpha = teaser.comingSoonGroup.alpha = 0;
		foreach (Component c in new Component[] { teaser.badNode, teaser.buildingLeft, teaser.buildingRight, teaser.buildingRightUpper, teaser.easterEggSprite, teaser.titleSprite })
			c.gameObject.SetActive(c == teaser.titleSprite);
		foreach (GameObject go in new[] { teaser.tree, teaser.comet1, teaser.comet2, teaser.comet3 }) go.SetActive(false);
	}

	static SplineSwipe SplineSwipe(string name, float x, int key)
	{
		SplineSwipe swipe = Thing<SplineSwipe>(name, Vector3.zero, 1);
		swipe.path = swipe.gameObject.AddComponent<iTweenPath>();
		swipe.path.nodes.AddRange(new[] { new Vector3(x - 1, 1, 0), new Vector3(x, 0.5f, 0), new Vector3(x + 1, 1, 0) });
		swipe.numberKeyPressToPlay = key;
		return swipe;
	}

	/// <summary>What a trailer tool's scene holds: a scene of its own with no goal to reach, and the stars that every level holds.</summary>
	static void TrailerScene()
	{
		Common(l => { l.isTrailer = true; l.goalFruitScore = 999; });
		Stars(3, false);
	}

	/// <summary>The trailer: a long camera move and zoom, with the screen capture rig beside it.</summary>
	static void Trailer()
	{
		TrailerScene();
		Trailer trailer = Thing<Trailer>("Trailer", Vector3.zero, 1);
		Assets.Child<ScreenCaptureRig>(trailer, "ScreenCaptureRig");
	}

	static void TrailerTimeLapse()
	{
		TrailerScene();
		Trailer_TimeLapse trailer = Thing<Trailer_TimeLapse>("Trailer_TimeLapse", Vector3.zero, 1);
		trailer.timeLapse = TimeLapse(trailer);
		trailer.cameraStart = new GameObject("CameraStart").transform;
		trailer.cameraStart.position = new Vector3(0, 5, 0);
		trailer.cameraStart.localScale = Vector3.one * 32;
		Placeholders.Fill(trailer);
		foreach (CanvasGroup g in new[] { trailer.outNowGroup, trailer.badgeGroup, trailer.secondScreenGroup }) { g.alpha = 0; g.gameObject.SetActive(false); }
	}

	static void TrailerTimeLapseIntro()
	{
		TrailerScene();
		Trailer_TimeLapseIntro trailer = Thing<Trailer_TimeLapseIntro>("Trailer_TimeLapseIntro", Vector3.zero, 1);
		trailer.timeLapse = TimeLapse(trailer);
		trailer.cameraEnd = new GameObject("CameraEnd").transform;
		trailer.cameraEnd.position = new Vector3(0, 2, 0);
	}

	/// <summary>The demo's last scene: a zone to plant in, a bad node, the sun, and the demo GUI.</summary>
	static void Cutscene20Demo()
	{
		GameState.DEMO_MODE = true;
		LevelState level = Common(l => { l.isCutscene = true; l.goalFruitScore = 999; });
		Zone(0, new Vector3(0, level.groundPosY, 0), 6, false);
		Stars(3, false);
		Cutscene20_Demo demo = Thing<Cutscene20_Demo>("Cutscene20_Demo", Vector3.zero, 1);
		demo.badNode = Thing<BadNode>("BadNode", new Vector3(3, 3, 0), 1);
		demo.badNode.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
		demo.badNode.spriteOverride = Assets.Child<SpriteRenderer>(demo.badNode, "Red");
		demo.cameraEnd = new GameObject("CameraEnd").transform;
		demo.cameraEnd.localScale = Vector3.one * 5.4f;
		Placeholders.Fill(demo);
		DemoGUI gui = new GameObject("DemoGUI").AddComponent<DemoGUI>();
		Placeholders.Fill(gui);
		gui.outroSplashGroup.alpha = 0;
		gui.outroSplashGroup.gameObject.SetActive(false);
	}

	static void PromoGIF()
	{
		TrailerScene();
		Placeholders.Fill(Thing<PromoGIF>("PromoGIF", Vector3.zero, 1));
	}

	/// <summary>A swipe played by key 1 and a transform that follows two paths after a second.</summary>
	static void Splines()
	{
		TrailerScene();
		SplineSwipe("SplineSwipe", 0, 1);
		SplineTransform spline = Thing<SplineTransform>("SplineTransform", Vector3.zero, 1);
		spline.targetTransform = Thing<SpriteRenderer>("Comet", Vector3.zero, 0.3f).transform;
		spline.delayTime = 1;
		spline.paths = new iTweenPath[2];
		for (int i = 0; i < 2; i++)
		{
			spline.paths[i] = Assets.Child<iTweenPath>(spline, "Path" + i);
			spline.paths[i].nodes.AddRange(new[] { new Vector3(-2, i, 0), new Vector3(0, i + 1, 0), new Vector3(2, i, 0) });
		}
		spline.pathTimes = new[] { 2f, 2f };
	}

	/// <summary>Frames at 30 a second while space toggles it, quitting after a second of them.</summary>
	static void ScreenshotMovie()
	{
		TrailerScene();
		var movie = new GameObject("ScreenshotMovie").AddComponent<ScreenshotMovie>();
		movie.sizeMultiplier = 1;
		movie.captureTime = 1;
		movie.quitOnFinish = true;
	}

	/// <summary>The goal's stars in a row across the sky, and a hidden secret one just below their middle.</summary>
	static void Stars(int goal, bool secret)
	{
		var score = new GameObject("StarsScore").AddComponent<StarsScore>();
		for (int i = 0; i < goal + (secret ? 1 : 0); i++)
		{
			Star star = Assets.Child<Star>(score, i < goal ? "Star" + i : "SecretStar");
			star.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(0.3f, 0.3f);
			star.isSecret = i == goal;
			star.transform.position = star.isSecret ? new Vector3(0, 3, 0) : new Vector3(-2.5f + 5f * i / Math.Max(1, goal - 1), 3.5f, 0);
		}
	}
}
