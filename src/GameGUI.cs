/*
 * Drives the in-level HUD and overlays. It fades CanvasGroups in and out using unscaled time, so
 * fades keep running while Time.timeScale is 0. It also runs looping tutorial hints that end once
 * GameState or LevelState report the player acted, and it handles the pause menu, camera menu, win
 * screen, level stepping and cutscene skipping. One instance is kept in a static field by Awake
 * and reached through Instance, and Start then configures the groups from GameState and LevelState
 * flags and spawns the treenglish particle effect. Much of the state is flags and stored
 * IEnumerator handles, shared between a public entry method and its coroutine so that a later call
 * can stop or check it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Every fade, tutorial loop and menu delay runs as a coroutine on this component, so they all need
/// its GameObject to be active.
/// </summary>
public class GameGUI : LittleMissBehaviour {

    // constants
    private const float UI_FADE_TIME = 0.5f;
    /// <summary>
    /// Seconds a prev/next button must be held before LevelNavHold_Internal starts stepping through
    /// levels.
    /// </summary>
    private const float QUICKNAV_HOLD_TIME = 0.5f;
    /// <summary>
    /// Seconds after the hold threshold over which the step delay eases from the start value to the
    /// end value.
    /// </summary>
    private const float QUICKNAV_LERP_TIME = 1.5f;
    /// <summary>
    /// Delay between steps when quick navigation begins; it shrinks toward the end value, e.g. 0.75
    /// s past the threshold the ratio is 0.75 / 1.5 = 0.5 and the delay is Lerp(0.3, 0.06, 0.5) =
    /// 0.18 s.
    /// </summary>
    private const float QUICKNAV_CYCLE_TIME_START = 0.3f;
    private const float QUICKNAV_CYCLE_TIME_END = 0.06f;

    // sfx
    public AudioClip buttonClip;
    /// <summary>
    /// All clips go through the same audio component; each Play...Sound method assigns its clip and
    /// its own volume before calling Play.
    /// </summary>
    public AudioClip confirmClip;
    public AudioClip cancelClip;
    public AudioClip selectClip;
    public AudioClip cameraClip;

    // tutorials
    public Transform gestureIconTransform;
    /// <summary>
    /// gestureIconTransform is placed at the zone or tree node, while gestureIcon's local Y is
    /// reset to 0 and tweened each cycle; the glow icon is used only on the first level.
    /// </summary>
    public SpriteRenderer gestureIcon;
    public SpriteRenderer gestureGlowIcon;
    /// <summary>
    /// Instantiated by TutorialSwipe only when the scene has no object named SwipeIcon.
    /// </summary>
    public GameObject swipeIconPrefab;

    // effects
    public SpriteRenderer screenFlashPrefab;
    /// <summary>
    /// Instantiated once in Start; the instance stays inactive until ShowTreenglishEffect.
    /// </summary>
    public ParticleSystem treenglishEffectPrefab;

    // in-game ui
    [Header("IN-GAME")]
    public CanvasGroup inGameGroup;
    public Button nextButton;
    public Button prevButton;
    public Button cameraButton;
    /// <summary>
    /// Both are revealed by SkipLevelPrompt_Internal, which then pulses the group's alpha for as
    /// long as showingSkip holds.
    /// </summary>
    public Image skipIcon;
    public CanvasGroup skipIconGroup;
    /// <summary>
    /// Captures, shares and stops sharing for the camera menu.
    /// </summary>
    public ScreenshotTool screenshotTool;

    // menu menu
    [Header("MENU")]
    public CanvasGroup menuGroup;
    public Button menuButton;
    public Button menuResumeButton;
    public Button menuCameraButton;
    public Button menuExitButton;
    /// <summary>
    /// Its world corners give HandleExitMenu the edge below which a tap closes the menu.
    /// </summary>
    public RectTransform menuBar;
    /// <summary>
    /// Kept equal to levelText by SetLevelText, so the pause menu shows the current level.
    /// </summary>
    public Text menuLevelText;

    // cam menu
    [Header("CAM MENU")]
    public CanvasGroup camMenuGroup;
    public Button camMenuResumeButton;
    public Button camMenuCameraButton;
    public Button camMenuShareButton;
    public Button camMenuScreenshotResumeButton;
    public Text camMenuPinchZoomText;

    // win
    [Header("WIN")]
    public CanvasGroup winGroup;
    public Button winButton;
    public Image winVignetteImage;
    public Image winImage;
    /// <summary>
    /// Scaled and faded by PulseWinButton; on a secret win its Image is tinted toward
    /// secretWinColor.
    /// </summary>
    public RectTransform pulseRect;
    /// <summary>
    /// WinLevel picks the next sprite for an ordinary win and the planet sprite for a secret win or
    /// a return to the main menu.
    /// </summary>
    public Sprite winNextSprite;
    public Sprite winPlanetSprite;

    // demo
    [Header("DEMO")]
    public CanvasGroup demoWinLogoGroup;

    // other
    [Header("OTHER")]
    public CanvasGroup screenFadeGroup;
    /// <summary>
    /// Both are faded through a CanvasGroup fetched from the same GameObject, so each text object
    /// needs one.
    /// </summary>
    public Text messageText, levelText;
    public Image skipCutsceneIcon;
    public CanvasGroup cutsceneGroup; // press any button to skip
    public CanvasGroup loadingScreenGroup;
    public Text pinchZoomText;
    public CanvasGroup pinchZoomGroup;
    public CanvasGroup signInScreenGroup;
    public CanvasGroup windowsSignInScreenGroup;
    /// <summary>
    /// Normal and disabled colour of the win button on a secret win; the highlight colour covers
    /// pressed and highlighted.
    /// </summary>
    public Color secretWinColor;
    public Color secretWinHighlightColor;
    public CanvasGroup popupMessageGroup;
    public Text popupMessageText;
    /// <summary>
    /// Read and written only by the parameterless ToggleHUD; Start resets it to false.
    /// </summary>
    private bool disableHUD = false;
    /// <summary>
    /// Kept so ShowMessage can cancel a hide that is still counting down.
    /// </summary>
    IEnumerator hideMessageEnumerator;
    /// <summary>
    /// pruneEnumerator and swipeEnumerator are kept so TutorialPruneEnd can stop the waiting
    /// routine and the looping swipe hint.
    /// </summary>
    IEnumerator pruneEnumerator;
    IEnumerator swipeEnumerator;
    /// <summary>
    /// Set at the start of TutorialSwipe; null until the swipe hint has run once.
    /// </summary>
    SpriteRenderer swipeIcon;
    /// <summary>
    /// Set by LevelNavHold_Internal once the hold threshold passes; the commit routines then load
    /// the level index reached instead of stepping once.
    /// </summary>
    private bool levelNavHeld = false;
    private float levelNavHoldStartTime;
    /// <summary>
    /// Lets a nav button hold stop the level-name fade-out so the text stays visible; the routine
    /// clears it when it finishes.
    /// </summary>
    private IEnumerator displayLevelRoutine;
    /// <summary>
    /// Set by SkipLevelPrompt; it turns the next button into a skip control and blocks forward hold
    /// navigation.
    /// </summary>
    private bool showingSkip = false;

    // treenglish
    private ParticleSystem treenglishEffect;
    /// <summary>
    /// First child transform of the spawned effect, found in Start and rotated by
    /// UpdateTreenglishEffect.
    /// </summary>
    Transform treenglishWindZoneTransform;

    // debug
    [Header("DEBUG")]
    public Text scoreDebugText;

    // public variables
    [HideInInspector]
    public bool cameraMode = false;
    /// <summary>
    /// True while the pause or camera menu is open; Update combines it with cameraMode to pick the
    /// matching resume.
    /// </summary>
    [HideInInspector]
    public bool isInMenu = false;
    /// <summary>
    /// True for 0.5 real seconds after a menu opens or closes; Update ignores the back key during
    /// that time.
    /// </summary>
    [HideInInspector]
    public bool isMenuTransitioning = false;


    // private variables
    private int skipCutsceneConfirmMode = 0;
    IEnumerator trySkipRoutine;
    /// <summary>
    /// Holds only the zone-based plant hint, so FadeOutPlantTutorial has a routine to stop.
    /// </summary>
    IEnumerator tutorialPlantRoutine;
    private static GameGUI instance;
    /// <summary>
    /// Layout last applied, so UpdateScreenOrientation moves buttons only when the orientation
    /// changes.
    /// </summary>
    private bool isScreenOrientationCurrentlyWidescreen = false;
    /// <summary>
    /// Counts down in Update after each back-key press; while positive, further presses are
    /// ignored.
    /// </summary>
    private float backButtonDebounceTimer = 0f;
    private const float BACK_BTN_DEBOUNCE_TIME = 0.5f;
    /// <summary>
    /// Guards both plant-hint routines so only one runs at a time.
    /// </summary>
    private bool isTutorialPlantActive = false;
    /// <summary>
    /// Captured from the icon on the first swipe hint and reused, so a restarted hint starts from
    /// the same spot rather than where a tween left it.
    /// </summary>
    private Vector3? swipeStartPos = null;
    private float? swipeStartZ = null;
    IEnumerator swipeColorRoutine;
    /// <summary>
    /// Set when TutorialSwipe had to create its own icon; the hint is then placed on a tree branch
    /// instead of at the scene icon.
    /// </summary>
    private bool isAutoTutorialPrune = false;
    private bool isTutorialTreenglishActive = false;
    /// <summary>
    /// Vector3.zero and -1 mean the icon's default pose has not been recorded yet; the first
    /// treenglish hint records it and later runs restore it.
    /// </summary>
    private Vector3 tutorialTreenglishGestureIconDefaultPos = Vector3.zero;
    private float tutorialTreenglishGestureIconDefaultAngle = -1f;
    /// <summary>
    /// Cached on the first treenglish hint and replayed every cycle.
    /// </summary>
    private iTweenEvent[] tutorialTreenglishGestureIconTweenEvents;
    /// <summary>
    /// showingPinchZoomTutorial is set as the hint starts; fadingInPinchZoomTutorial holds during
    /// its 2 s fade-in so a hide waits for it.
    /// </summary>
    private bool showingPinchZoomTutorial = false;
    private const float PINCH_ZOOM_TUT_FADE_TIME = 2f;
    private float defaultPinchZoomTextAlpha;
    private bool fadingInPinchZoomTutorial = false;
    Vector3 windZoneAngles = Vector3.zero;
    /// <summary>
    /// Kept so ResetWinLevel can stop the endless pulse loop.
    /// </summary>
    private IEnumerator pulseWinButtonRoutine;

    public static GameGUI Instance {
        get { return instance; }
    }

    /// <summary>
    /// Keeps the first instance; a later copy destroys its whole GameObject and returns.
    /// </summary>
    private void Awake() {
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        } else {
            instance = this;
        }
    }

    private void Start() {
        // Places the GUI object at the world origin.
        transform.position = Vector3.zero;

        disableHUD = false;

        // Demo builds hide the menu and camera buttons and show the demo logo group.
        if (GameState.DEMO_MODE) {
            this.menuButton.gameObject.SetActive(false);
            this.menuCameraButton.gameObject.SetActive(false);
            this.cameraButton.gameObject.SetActive(false);
            this.demoWinLogoGroup.gameObject.SetActive(true);
        }

        // On the main menu the HUD is hidden and Start returns here, so zones, the skip prompt and
        // the treenglish effect are not set up.
        if (GameState.Instance.IsLevelMainMenu()) {
            this.inGameGroup.gameObject.SetActive(false);
            return;
        }

        // The first level has no menu button; Update sends the back key to the quit confirmation
        // there.
        if (GameState.Instance.IsFirstLevel()) {
            this.menuButton.gameObject.SetActive(false);
        }

        // Cutscenes and trailers hide the HUD at once and only set the level text, skipping
        // NewLevel's name fade and tutorials.
        if (LevelState.Instance.isCutscene || LevelState.Instance.isTrailer) {
            ToggleHUD(false);
            SetLevelText();
        } else {
            NewLevel();
        }

            // Nav buttons start hidden; the next button comes back only through SkipLevelPrompt.
            this.prevButton.gameObject.SetActive(false);
            this.nextButton.gameObject.SetActive(false);

        // Zones fade in when the level shows them and are otherwise hidden without a fade.
        if (LevelState.Instance.showZones) {
            ToggleZones(true, true);
        } else {
            ToggleZones(false, false);
        }

        if (GameState.Instance.ShouldShowSkip()) {
            SkipLevelPrompt();
        }

        // create treenglish effect
        this.treenglishEffect = (ParticleSystem)Instantiate(this.treenglishEffectPrefab, Vector3.zero, Quaternion.Euler(270f, 0f, 0f));
        // The dark variant sets the start colour to mid grey.
        if (LevelState.Instance.darkColorTreenglishEffect) {
            ParticleSystem.MainModule main = this.treenglishEffect.main;
            main.startColor = new Color(0.5f, 0.5f, 0.5f);
        }
        // GetComponentsInChildren includes the root's own transform, so the loop skips it and
        // keeps the first other transform as the wind zone.
        Transform[] comps = treenglishEffect.GetComponentsInChildren<Transform>();
        foreach (Transform tr in comps) {
            if (tr != this.treenglishEffect.transform) {
                this.treenglishWindZoneTransform = tr;
                break;
            }
        }
        // Hidden until ShowTreenglishEffect activates it.
        this.treenglishEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the same visibility, fade flag and fadeTime to every zone in the level.
    /// </summary>
    public void ToggleZones(bool value, bool fade = false, float fadeTime = -1f) {
        for (int i = 0; i < LevelState.Instance.zones.Count; i++) {
            LevelState.Instance.zones[i].Toggle(value, fade, fadeTime);
        }
    }

	// Update is called once per frame
	void Update () {
        // Counts down with unscaled time, so the debounce still expires while the game is paused
        // at timeScale 0.
        if (this.backButtonDebounceTimer > 0f) {
            this.backButtonDebounceTimer -= Time.unscaledDeltaTime;
        }

        // Ignored on the main menu, during the debounce and during the 0.5 s menu transition, so a
        // quick double press cannot open and close a menu at once.
        if (!GameState.Instance.IsLevelMainMenu() && 
            this.backButtonDebounceTimer <= 0f &&
            !this.isMenuTransitioning) {
            // back button on android
            if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu)) {
                this.backButtonDebounceTimer = BACK_BTN_DEBOUNCE_TIME;
                // The camera-menu case is checked before the plain menu case because both set
                // isInMenu.
                if (GameState.Instance.IsFirstLevel()) {
                    GameState.Instance.Android_ConfirmQuitGame();
                } else if (isInMenu && cameraMode) {
                    CamMenu_Resume();
                } else if (isInMenu) {
                    Menu_Resume();
                } else {
                    Menu();
                }
            }
        }

        // Shows fruit score against the goal each frame while the debug score is on.
        if (GameState.DEBUG_MODE) {
            if (GameState.debugScore) {
                this.scoreDebugText.text = GameState.Instance.player.fruitScore + "/" + LevelState.Instance.goalFruitScore;
            }
        }
	}

    void LateUpdate() {
        UpdateScreenOrientation();
    }

    void UpdateScreenOrientation() {
        // Widescreen spreads the buttons to ±33% of the menu group's width, e.g. a width of 1200
        // puts them at -396 and 396; otherwise fixed offsets of ±100 are used.
        if (!this.isScreenOrientationCurrentlyWidescreen && GameState.Instance.IsWidescreen()) {
            this.isScreenOrientationCurrentlyWidescreen = true;
            float width = this.menuGroup.GetComponent<RectTransform>().rect.width;
            Util.SetPosX(this.menuResumeButton.GetComponent<RectTransform>(), -0.33f * width);
            Util.SetPosX(this.menuExitButton.GetComponent<RectTransform>(), 0.33f * width);
            Util.SetPosX(this.camMenuResumeButton.GetComponent<RectTransform>(), 0.33f * width);
        } else if (this.isScreenOrientationCurrentlyWidescreen && !GameState.Instance.IsWidescreen()) {
            this.isScreenOrientationCurrentlyWidescreen = false;
            Util.SetPosX(this.menuResumeButton.GetComponent<RectTransform>(), -100f);
            Util.SetPosX(this.menuExitButton.GetComponent<RectTransform>(), 100f);
            Util.SetPosX(this.camMenuResumeButton.GetComponent<RectTransform>(), 100f);
        }
    }

    public void NewLevel() {
        // The name fade and HUD fade-in happen only while a level is being played; when the intro
        // transition is skipped the HUD is made interactable without fading.
        if (GameState.Instance.IsPlayingLevel()) {

            this.levelText.gameObject.SetActive(true);

            this.displayLevelRoutine = DisplayLevelName();
            StartCoroutine(this.displayLevelRoutine);

            if (GameState.skipIntroTransition) {
                this.inGameGroup.interactable = true;
            } else {
                FadeIn();
            }
        }
        // Tutorials are started whether or not a level is being played.
        Tutorials();
    }

    // display the level name
    private IEnumerator DisplayLevelName() {

        // Timeline: fade in over 0.25 s, start fading out at 0.75 s over 1 s, then disable the
        // text at about 1.75 s.
        if (GameState.DEBUG_MODE) {
            GameState.Instance.DebugLevelNames();
        }

        // A negative index has no level name, so the text is disabled and the handle cleared
        // before returning.
        if (GameState.Instance.levelIndex < 0) {
            this.levelText.enabled = false;
            this.displayLevelRoutine = null;
            yield break;
        }

        SetLevelText();
        FadeTextIn(this.levelText, 0.25f);

        yield return new WaitForSeconds(0.75f);

        FadeTextOut(this.levelText, 1f);

        yield return new WaitForSeconds(1f);

        this.levelText.enabled = false;

        this.displayLevelRoutine = null;
    }

    /// <summary>
    /// Sets the text at once with no fade; quick navigation starts it for every step.
    /// </summary>
    private IEnumerator DisplayQuickLevelName() {
        SetLevelText();
        yield break;
    }

    /// <summary>
    /// Writes the same string to the HUD and pause-menu texts.
    /// </summary>
    private void SetLevelText() {
        this.levelText.enabled = true;
        string str = GameState.Instance.GetLevelText(GameState.Instance.levelIndex);
        this.levelText.text = str;
        this.menuLevelText.text = str;
    }

    public void FadeIn() {
        // The HUD fades in over 2 s.
        FadeGroupIn(this.inGameGroup, 2.0f);
    }

    public void FadeOut(float delay = 0f, float timeOverride = -1f) {
        StartCoroutine(FadeOut_Internal(delay, timeOverride));
    }

    private IEnumerator FadeOut_Internal(float delay = 0f, float timeOverride = -1f) {

        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        // A timeOverride of zero or less means the 1.5 s default; FinishLevel passes 1.25 s.
        float time = (timeOverride > 0f ? timeOverride : 1.5f);

        FadeGroupOut(this.inGameGroup, time);
        // The plant hint fades out over the same time as the HUD.
        Instance.FadeOutPlantTutorial(time);
    }

    public void GooglePlay_SignInDialog() {
        FadeGroupIn(this.signInScreenGroup, UI_FADE_TIME);
    }

    /// <summary>
    /// Sign-in and not-now both close the dialog the same way and continue through the same
    /// callback; they differ only in the GameState sign-in call.
    /// </summary>
    public void GooglePlay_SignIn() {
        PlayConfirmSound();
        FadeGroupOut(this.signInScreenGroup, UI_FADE_TIME);
        GameState.Instance.GooglePlay_SignIn();
        StartCoroutine(GooglePlay_SignInDialogCallBack_Internal());
    }

    public void GooglePlay_NotNow() {
        PlayConfirmSound();
        FadeGroupOut(this.signInScreenGroup, UI_FADE_TIME);
        GameState.Instance.GooglePlay_SignOut();
        StartCoroutine(GooglePlay_SignInDialogCallBack_Internal());
    }

    /// <summary>
    /// Marks the sign-in step done, then waits 1.25 s, long enough for the 0.5 s dialog fade,
    /// before advancing the level.
    /// </summary>
    private IEnumerator GooglePlay_SignInDialogCallBack_Internal() {
        GameState.Instance.justSignedInToIntro = true;
        yield return new WaitForSeconds(1.25f);
        GameState.Instance.NextLevel(false, false, true);
    }

    public void Tutorials() {
        // Demo mode also starts the prune hint on every level except the first, and the plant hint
        // on any level without the treenglish tutorial.
        if (LevelState.Instance.isTutorialPrune ||
            (GameState.DEMO_MODE && !GameState.Instance.IsFirstLevel())) {
            TutorialPrune();
        }

        if (LevelState.Instance.isTutorialPlant ||
            (GameState.DEMO_MODE && !(LevelState.Instance.isTutorialTreenglish))) {
            TutorialPlant(LevelState.Instance.tutorialPlantDelay);
        }

        if (LevelState.Instance.isTutorialTreenglish) {
            TutorialTreenglish();
        }

        if (PruneUtil.IsLevel("Attract00")) {
            TutorialDrag();
        }

        // The pinch-zoom routine decides for itself whether to show anything.
        if (LevelState.Instance.allowTutorialZoom || LevelState.Instance.forceTutorialZoom) {
            StartCoroutine(RunPinchZoomTutorial());
        }
    }

    /// <summary>
    /// With a tree node the hint circles that node; otherwise it points at a zone and the routine
    /// is stored so FadeOutPlantTutorial can stop it.
    /// </summary>
    public void TutorialPlant(float delay = 0f, TreeNode treeNode = null) {
        if (treeNode != null) {
            StartCoroutine(TutorialPlantTreeNode_Internal(delay, treeNode));
        } else {
            this.tutorialPlantRoutine = TutorialPlant_Internal(delay);
            StartCoroutine(tutorialPlantRoutine);
        }
    }

    private IEnumerator TutorialPlant_Internal(float delay = 0f) {
        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        // Nothing to show if the player already planted or a hint is running, so a repeat call
        // does not double the icon.
        if (GameState.Instance.player.plantedTree ||
            isTutorialPlantActive) {
            yield break;
        }

        if (LevelState.Instance.zones.Count == 0) {
            yield break;
        }

        // Prefers the first ground zone or the zone with id 0, falling back to the first zone.
        Zone zone = LevelState.Instance.zones[0];
        foreach (Zone z in LevelState.Instance.zones) {
            if (z.isGround || z.id == 0) {
                zone = z;
                break;
            }
        }

        // A zone whose z rotation is not about 0 gets a hint only on Attract21, where the icon is
        // flipped 180° and moves downward.
        bool upsideDownSpecialCase = false;
        if (!Util.Approximately(zone.transform.eulerAngles.z, 0f, 1f)) {
            upsideDownSpecialCase = PruneUtil.IsLevel("Attract21");
            if (!upsideDownSpecialCase) {
                yield break;
            } 
        }

        // Start offsets from the zone: normal -0.75, first level -1.6 + 0.5 = -1.1, upside-down
        // +0.5; the icon then travels moveY in local Y.
        float moveY = upsideDownSpecialCase ? -0.5f : 0.75f;
        if (GameState.Instance.IsFirstLevel()) {
            moveY = 1.6f;
        }
        float speed = GameState.Instance.IsFirstLevel() ? 0.6f : 1.0f;
        if (upsideDownSpecialCase) {
            Util.SetRotZ(this.gestureIcon.transform, 180f);
        }

        // Pause after each cycle; the first level also runs at speed 0.6, slowing every step.
        float repeatDelay = (GameState.Instance.IsFirstLevel() ? 2.5f : 3.5f);
        float yOffset = (GameState.Instance.IsFirstLevel() ? 0.5f : 0f);

        this.gestureIconTransform.position = zone.transform.position + Vector3.up * (-moveY + yOffset) + Vector3.right * LevelState.Instance.tutorialPlantXOffset;
        this.gestureIconTransform.eulerAngles = Vector3.zero;
        this.gestureIcon.gameObject.SetActive(true);

        this.isTutorialPlantActive = true;

        // The glow starts fully transparent and is pulsed to 40/255 alpha each cycle.
        if (GameState.Instance.IsFirstLevel()) {
            this.gestureGlowIcon.gameObject.SetActive(true);
            this.gestureGlowIcon.color = Util.SetAlpha(this.gestureGlowIcon.color, 0f);
        }

        // One cycle waits 0.2/speed + 0.9/speed + repeatDelay: 4.6 s normally, or 0.33 + 1.5 + 2.5
        // ≈ 4.33 s on the first level.
        while (true) {
            if (GameState.Instance.IsFirstLevel()) {
                GameState.Instance.ColorTo(this.gestureGlowIcon.gameObject, Util.SetAlpha(this.gestureGlowIcon.color, 40f / 255f), 0.2f);
            }

            GameState.Instance.ColorTo(this.gestureIcon.gameObject, Util.SetAlpha(this.gestureIcon.color, 1f), 0.5f / speed);

            // Resets local Y so each cycle's move starts again from the anchor.
            Util.SetLocalPosY(this.gestureIcon.transform, 0f);

            LeanTween.moveLocalY(this.gestureIcon.gameObject, moveY, 1.6f / speed).setEase(LeanTweenType.easeInOutSine);

            yield return new WaitForSeconds(0.2f / speed);

            if (GameState.Instance.IsFirstLevel()) {
                GameState.Instance.ColorTo(this.gestureGlowIcon.gameObject, Util.SetAlpha(this.gestureGlowIcon.color, 0f), 0.66f / speed);
            }

            yield return new WaitForSeconds(0.9f / speed);

            GameState.Instance.ColorTo(this.gestureIcon.gameObject, Util.SetAlpha(this.gestureIcon.color, 0f), 0.5f / speed);

            yield return new WaitForSeconds(repeatDelay);

            // Planting is checked only at the end of a cycle, so the icon can finish its current
            // cycle after the player plants.
            if (GameState.Instance.player.plantedTree) {
                this.isTutorialPlantActive = false;
                this.gestureIcon.gameObject.SetActive(false);
                yield break;
            }
        }
    }

    /// <summary>
    /// Acts only while a plant hint is active; the flag is cleared so a later TutorialPlant can
    /// start a new hint.
    /// </summary>
    public void FadeOutPlantTutorial(float time) {
        if (this.isTutorialPlantActive) {
            if (this.tutorialPlantRoutine != null) {
                StopCoroutine(this.tutorialPlantRoutine);
            }

            GameState.Instance.StopColorLerp(this.gestureIcon.gameObject);
            GameState.Instance.ColorTo(this.gestureIcon.gameObject, Util.SetAlpha(this.gestureIcon.color, 0f), time);
            this.isTutorialPlantActive = false;
        }
    }

    /// <summary>
    /// Only disables the renderer; the active flag and the routine are left as they are.
    /// </summary>
    public void HidePlantTutorial() {
        this.gestureIcon.enabled = false;
    }

    /// <summary>
    /// Coroutine arguments are evaluated when the coroutine starts, so treeNode must be non-null by
    /// then.
    /// </summary>
    private IEnumerator TutorialPlantTreeNode_Internal(float delay = 0f, TreeNode treeNode = null) {
        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        if (treeNode.plantedTree ||
            isTutorialPlantActive) {
            yield break;
        }

        this.isTutorialPlantActive = true;

        // Offsets from the node's centre by radius - 0.2 along Util.AngleToUnitVector of
        // tutorialPlantAngle, and rotates the anchor to the same angle so the local-Y move follows
        // it.
        this.gestureIconTransform.position = treeNode.transform.position + Util.AngleToUnitVector(treeNode.tutorialPlantAngle, true) * (treeNode.radius - 0.2f);
        Util.SetRotZ(this.gestureIconTransform, treeNode.tutorialPlantAngle);
        this.gestureIcon.gameObject.SetActive(true);

        float moveY = 0.4f;

        // One cycle: fade in 0.5 s, move 0.4 over 1.3 s, fade out from 0.8 s, then 2.5 s rest, 3.3
        // s in all.
        while (true) {
            GameState.Instance.ColorTo(this.gestureIcon.gameObject, Util.SetAlpha(this.gestureIcon.color, 1f), 0.5f);

            Util.SetLocalPosY(this.gestureIcon.transform, 0f);

            LeanTween.moveLocalY(this.gestureIcon.gameObject, moveY, 1.3f);

            yield return new WaitForSeconds(0.8f);

            GameState.Instance.ColorTo(this.gestureIcon.gameObject, Util.SetAlpha(this.gestureIcon.color, 0f), 0.5f);

            yield return new WaitForSeconds(2.5f);

            if (treeNode.plantedTree) {
                this.isTutorialPlantActive = false;
                this.gestureIcon.gameObject.SetActive(false);
                yield break;
            }
        }
    }

    public void TutorialPrune() {
        // Stored so TutorialPruneEnd can stop it while it is still waiting.
        this.pruneEnumerator = TutorialPrune_Internal();
        StartCoroutine(this.pruneEnumerator);
    }

    private IEnumerator TutorialPrune_Internal() {
        // wait for player to plant seed
        if (!GameState.Instance.IsLevelMainMenu()) {
            // Waits for the first planting except on the main menu.
            while (!GameState.Instance.player.plantedTree) {
                yield return null;
            }
        }

        // Cleared before the delay, so only a prune made during the delay cancels the hint.
        GameState.firstTimePruned = false;

        // wait a little bit
        if (LevelState.Instance.isTutorialPrune) {
            yield return new WaitForSeconds(LevelState.Instance.tutorialPruneDelay);
        } else if (GameState.DEMO_MODE) {
            // Demo levels without a prune tutorial wait 19 s.
            yield return new WaitForSeconds(20.0f - 1.0f);
        }

        // player already pruned?
        if (GameState.firstTimePruned) {
            yield break;
        }

        this.swipeEnumerator = TutorialSwipe("SwipeIcon");
        StartCoroutine(this.swipeEnumerator);
    }

    /// <summary>
    /// Uses the scene's SwipeIcon object if there is one, otherwise creates one from the prefab and
    /// switches to branch placement.
    /// </summary>
    private IEnumerator TutorialSwipe(string swipeObjName = "SwipeIcon") {

        // locate a valid swipe obj
        GameObject obj = GameObject.Find("SwipeIcon");
        if (obj == null) {
            // create your own icon
            obj = (GameObject)Instantiate(swipeIconPrefab);
            obj.name = "SwipeIcon";
            isAutoTutorialPrune = true;
        }
        this.swipeIcon = obj.GetComponent<SpriteRenderer>();

        // constants
        const float totalTime = 2f;

        float direction = 1f;

        // The start position is recorded only once across restarts.
        if (!this.swipeStartPos.HasValue) {
            this.swipeStartPos = this.swipeIcon.transform.position;
        }

        this.swipeIcon.transform.position = this.swipeStartPos.Value;

        // A created icon needs a first tree with at least two branches and a non-trunk branch;
        // otherwise the hint ends as if the player had pruned.
        if (isAutoTutorialPrune) {
            if (GameState.Instance.trees.Count == 0 || GameState.Instance.trees[0].branches.Count < 2) {
                TutorialPruneEnd(restart: false);
                yield break;
            }

            TreeBranch branch = GameState.Instance.trees[0].GetFirstNonTrunkBranch(LevelState.Instance.autoTutorialPruneOnRightBranch);
            if (branch == null) {
                TutorialPruneEnd(restart: false);
                yield break;
            }

            // Centres the icon on the branch plus the level's X offset, and makes that the start
            // position for restarts.
            Vector3 swipePos = branch.GetMidPos(false);
            swipePos += Vector3.right * LevelState.Instance.autoTutorialPruneXOffset;
            this.swipeIcon.transform.position = swipePos;
            this.swipeStartPos = swipePos;

        } else if (GameState.Instance.IsFirstLevel()) {
            Tree tree = null;
            for (int i = GameState.Instance.trees.Count - 1; i >= 0; i--) {
                if (GameState.Instance.trees[i].IsPlanted()) {
                    tree = GameState.Instance.trees[i];
                    break;
                }
            }
            if (tree != null) {
                Util.SetX(this.swipeIcon.transform, tree.transform.position.x + 0.37f);
            }
        }

        if (!this.swipeStartZ.HasValue) {
            this.swipeStartZ = this.swipeIcon.transform.eulerAngles.z;
        }

        // One cycle: fade in, reset to the start angle, rotate 100° lower over 1.5 s, fade out at
        // 1 s, then rest 2 s, 3 s in all.
        while (true) {
            GameState.Instance.ColorTo(swipeIcon.gameObject, Util.SetAlpha(swipeIcon.color, 1f), UI_FADE_TIME);
            Util.SetRotZ(this.swipeIcon.transform, this.swipeStartZ.Value);
            iTween.RotateTo(this.swipeIcon.gameObject, iTween.Hash("z", this.swipeStartZ.Value - (direction * 100f), "time", 1.5f, "easetype", iTween.EaseType.easeInOutSine));

            // tween
            yield return new WaitForSeconds(totalTime / 2.0f);

            GameState.Instance.ColorTo(swipeIcon.gameObject, Util.SetAlpha(swipeIcon.color, 0f), UI_FADE_TIME);

            // rest
            yield return new WaitForSeconds(totalTime);
        }
    }

    public void TutorialPruneEnd(bool restart = false) {
        StartCoroutine(TutorialPruneEnd_Internal(restart));
    }

    private IEnumerator TutorialPruneEnd_Internal(bool restart) {
        // Restart stops both prune routines and any tweens, fades a visible icon out, waits 0.1 s
        // and starts over from TutorialPrune, which waits for planting and the delay again.
        if (restart) {
            GameState.firstTimePruned = false;

            if (this.pruneEnumerator != null) {
                StopCoroutine(this.pruneEnumerator);
            }
            if (this.swipeEnumerator != null) {
                StopCoroutine(this.swipeEnumerator);
            }

            if (this.swipeIcon != null) {
                GameState.Instance.StopColorLerp(this.swipeIcon.gameObject);
                iTween.Stop(this.swipeIcon.gameObject);
                if (this.swipeIcon.color.a > 0) {
                    GameState.Instance.ColorTo(this.swipeIcon.gameObject, Util.SetAlpha(this.swipeIcon.color, 0f), UI_FADE_TIME * 0.8f);
                }
            }

            yield return new WaitForSeconds(0.1f);

            TutorialPrune();

        } else {
            // Marks the prune done so a waiting TutorialPrune_Internal exits; swipeIcon is set
            // whenever swipeEnumerator has been started, because the swipe routine assigns it
            // before its first yield.
            GameState.firstTimePruned = true;

            if (this.swipeEnumerator != null) {
                StopCoroutine(this.swipeEnumerator);
                GameState.Instance.StopColorLerp(this.swipeIcon.gameObject);
                GameState.Instance.ColorTo(this.swipeIcon.gameObject, Util.SetAlpha(this.swipeIcon.color, 0f), UI_FADE_TIME);
            }
        }
    }

    public void TutorialInfected() {
    }

    private void TutorialDrag() {
        StartCoroutine(TutorialDrag_Internal());
    }

    /// <summary>
    /// Waits 2 s, then for planting, then 3 s more, and shows nothing if the player dragged
    /// meanwhile.
    /// </summary>
    private IEnumerator TutorialDrag_Internal() {
        GameState.firstTimeDragged = false;
        yield return new WaitForSeconds(2f);

        // wait for player to plant seed
        while (!GameState.Instance.player.plantedTree) {
            yield return null;
        }

        // wait a little bit
        yield return new WaitForSeconds(3f);

        // player already dragged?
        if (GameState.firstTimeDragged) {
            yield break;
        }

        // locate a valid swipe obj
        SpriteRenderer tapIcon = GameObject.Find("TapIcon").GetComponent<SpriteRenderer>();
        Vector3 startPos = tapIcon.transform.position;

        // One cycle: fade in 0.5 s, move up 1.5 over 1.5 s while waiting 0.75 s, fade out 0.5 s,
        // rest 1.6 s; firstTimeDragged is checked three times per cycle so the icon fades soon
        // after a drag.
        while (true) {
            tapIcon.transform.position = startPos;

            GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color, 1f), UI_FADE_TIME);
            yield return new WaitForSeconds(UI_FADE_TIME);

            if (GameState.firstTimeDragged) {
                GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color, 0f), UI_FADE_TIME * 0.5f);
                yield break;
            }

            // tween
            LeanTween.move(tapIcon.gameObject, tapIcon.transform.position + new Vector3(0f, 1.5f, 0f), 1.5f);

            yield return new WaitForSeconds(1.5f * 0.5f);

            GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color, 0f), UI_FADE_TIME);
            yield return new WaitForSeconds(UI_FADE_TIME);

            // check again
            if (GameState.firstTimeDragged) {
                GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color, 0f), UI_FADE_TIME * 0.5f);
                yield break;
            }

            // rest
            yield return new WaitForSeconds(1.6f);

            // check one more time
            if (GameState.firstTimeDragged) {
                GameState.Instance.ColorTo(tapIcon.gameObject, Util.SetAlpha(tapIcon.color, 0f), UI_FADE_TIME * 0.5f);
                yield break;
            }
        }
    }

    public void TutorialTreenglish(bool replant = false) {
        StartCoroutine(TutorialTreenglish_Internal(replant));
    }

    private IEnumerator TutorialTreenglish_Internal(bool replant = false) {
        // A replant shows the hint after 2 s; otherwise it waits 5.5 s.
        float delay = (replant ? 2f : 5.5f);

        yield return new WaitForSeconds(delay);

        // Skipped if a tree is already planted or the hint is already running.
        if (GameState.Instance.player.plantedTree ||
            this.isTutorialTreenglishActive) {
            yield break;
        }

        if (this.tutorialTreenglishGestureIconTweenEvents == null) {
            this.tutorialTreenglishGestureIconTweenEvents = LevelState.Instance.treenglishTutorialGestureIcon.GetComponents<iTweenEvent>();
        }
        // The first run records the icon's position and angle; later runs restore them before
        // showing it.
        if (this.tutorialTreenglishGestureIconDefaultPos == Vector3.zero) {
            this.tutorialTreenglishGestureIconDefaultPos = LevelState.Instance.treenglishTutorialGestureIcon.transform.position;
        } else {
            LevelState.Instance.treenglishTutorialGestureIcon.transform.position = this.tutorialTreenglishGestureIconDefaultPos;
        }
        if (this.tutorialTreenglishGestureIconDefaultAngle == -1f) {
            this.tutorialTreenglishGestureIconDefaultAngle = LevelState.Instance.treenglishTutorialGestureIcon.transform.eulerAngles.z;
        } else {
            Util.SetRotZ(LevelState.Instance.treenglishTutorialGestureIcon.transform, this.tutorialTreenglishGestureIconDefaultAngle);
        }

        this.isTutorialTreenglishActive = true;

        LevelState.Instance.treenglishTutorialEffect.gameObject.SetActive(true);
        LevelState.Instance.treenglishTutorialEffect.Play();
        LevelState.Instance.treenglishTutorialGestureIcon.enabled = true;

        // Fades the particles in while the gesture loop runs.
        StartCoroutine(FadeInTreenglishTutorialEffect());

        // StopTutorialTreenglish clears the flag, and the loop ends at its next check; each cycle
        // waits 2.25 + 0.75 + 1 = 4 s.
        while (this.isTutorialTreenglishActive) {

            foreach (iTweenEvent tweenEvent in this.tutorialTreenglishGestureIconTweenEvents) {
                tweenEvent.Play();
            }

            // Alpha is zeroed before the fade so every cycle fades in from invisible.
            LevelState.Instance.treenglishTutorialGestureIcon.color = Util.SetAlpha(LevelState.Instance.treenglishTutorialGestureIcon.color, 0f);
            GameState.Instance.ColorTo(LevelState.Instance.treenglishTutorialGestureIcon.gameObject, Util.SetAlpha(LevelState.Instance.treenglishTutorialGestureIcon.color, 1f), 0.75f);

            yield return new WaitForSeconds(2.25f);

            GameState.Instance.ColorTo(LevelState.Instance.treenglishTutorialGestureIcon.gameObject, Util.SetAlpha(LevelState.Instance.treenglishTutorialGestureIcon.color, 0f), 0.75f);

            yield return new WaitForSeconds(0.75f);

            foreach (iTweenEvent tweenEvent in this.tutorialTreenglishGestureIconTweenEvents) {
                tweenEvent.Stop();
            }

            // Tweens are stopped first so the reset pose is not moved again.
            LevelState.Instance.treenglishTutorialGestureIcon.transform.position = this.tutorialTreenglishGestureIconDefaultPos;
            Util.SetRotZ(LevelState.Instance.treenglishTutorialGestureIcon.transform, this.tutorialTreenglishGestureIconDefaultAngle);

            yield return new WaitForSeconds(1f);
        }
    }

    private IEnumerator FadeInTreenglishTutorialEffect() {
        // Holds up to 5 * 20 = 100 particles; only those alive when the routine starts are
        // recoloured.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[5 * 20];
        int cnt = LevelState.Instance.treenglishTutorialEffect.GetParticles(particles);

        const float DURATION = 1f;

        // Steps the start-colour alpha from 0 to 1 over one second of scaled time and writes the
        // particles back each frame.
        for (float t = 0; t < DURATION; t += Time.deltaTime) {

            for (int i = 0; i < cnt; i++) {
                particles[i].startColor = new Color(1f, 1f, 1f, t / DURATION);
            }

            LevelState.Instance.treenglishTutorialEffect.SetParticles(particles, cnt);

            yield return null;
        }
    }

    public void StopTutorialTreenglish() {
        StartCoroutine(StopTutorialTreenglish_Internal());
    }

    /// <summary>
    /// Stops and hides the effect and the gesture icon; null checks skip tween events whose
    /// component has been destroyed.
    /// </summary>
    private IEnumerator StopTutorialTreenglish_Internal() {
        this.isTutorialTreenglishActive = false;
        LevelState.Instance.treenglishTutorialEffect.Stop();
        LevelState.Instance.treenglishTutorialEffect.gameObject.SetActive(false);
        LevelState.Instance.treenglishTutorialGestureIcon.enabled = false;

        if (this.tutorialTreenglishGestureIconTweenEvents != null) {
            foreach (iTweenEvent tweenEvent in this.tutorialTreenglishGestureIconTweenEvents) {
                if (tweenEvent != null) {
                    tweenEvent.Stop();
                }
            }
        }
        yield break;
    }

    private IEnumerator RunPinchZoomTutorial() {
        float timer = 1f;
        // The default alpha is recorded before the early exits, so the pulse below has a base
        // value.
        this.defaultPinchZoomTextAlpha = this.pinchZoomText.color.a;
        
        // No hint once manual camera has been used more than twice overall, or past chapter 2.
        if (GameState.numTimesUsedManualCam > 2) {
            yield break;
        }
        
        if (GameState.Instance.chapterIndex > 2) {
            yield break;
        }

        // A forced hint appears after 6 s whatever the tree state; the loop still watches for
        // manual camera use.
        if (LevelState.Instance.forceTutorialZoom) {
            yield return new WaitForSeconds(6f);
            StartCoroutine(ShowPinchZoomTutorial());
        }

        while (true) {

            // Manual camera use this level ends the routine, hiding the hint if it is showing.
            if (LevelState.Instance.camController.timesUsedManualCamThisLevel > 0) {
                if (this.showingPinchZoomTutorial) {
                    StartCoroutine(HidePinchZoomTutorial());
                    yield break;
                } else {
                    yield break;
                }
            }

            if (this.showingPinchZoomTutorial) {
                Color c = this.pinchZoomText.color;
                // Pulses ±0.25 around the default alpha at 2.4 rad/s, a period of about 2.6 s.
                c.a = this.defaultPinchZoomTextAlpha + Mathf.Sin(2.4f * Time.time) * 0.25f;
                this.pinchZoomText.color = c;
                
            } else {

                Tree playerTree = GameState.Instance.activeTree;
                // Shows the hint after 1 s of continuous valid state: a tree exists, is not
                // growing, is not lost and the level is not won; any invalid frame resets the
                // timer.
                bool valid = (playerTree != null && !playerTree.currentlyGrowing && !playerTree.IsTreeLost() && !LevelState.Instance.HasWonLevel());
                if (valid) {
                    timer -= Time.deltaTime;
                    if (timer <= 0f) {
                        // ShowPinchZoomTutorial sets showingPinchZoomTutorial before its first
                        // yield, so this branch starts it only once.
                        StartCoroutine(ShowPinchZoomTutorial());
                    }
                } else {
                    timer = 1f;
                }
            }
            yield return null;
        }
    }

    private IEnumerator ShowPinchZoomTutorial() {
        this.showingPinchZoomTutorial = true;
        FadeGroupIn(this.pinchZoomGroup, PINCH_ZOOM_TUT_FADE_TIME);
        this.fadingInPinchZoomTutorial = true;
        yield return new WaitForSeconds(PINCH_ZOOM_TUT_FADE_TIME);
        this.fadingInPinchZoomTutorial = false;
    }

    private IEnumerator HidePinchZoomTutorial() {
        // Waits for any fade-in to finish, then 0.5 s, so the hint is never faded out while still
        // fading in.
        while (this.fadingInPinchZoomTutorial) {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        this.showingPinchZoomTutorial = false;
        FadeGroupOut(this.pinchZoomGroup, PINCH_ZOOM_TUT_FADE_TIME);
    }

    public void WinLevel(bool secretWin = false) {
        // StartCoroutine cannot run on an inactive GameObject, so an inactive GUI skips the win
        // display.
        if (!this.gameObject.activeInHierarchy) {
            return;
        }
        // The camera button appears on a win except on the first level and in demo mode.
        if (!GameState.Instance.IsFirstLevel() && !GameState.DEMO_MODE) {
            FadeButtonIn(this.cameraButton, 1f);
        }
        this.skipIcon.gameObject.SetActive(false);
        this.nextButton.gameObject.SetActive(false);
        
        // A secret win swaps in the planet sprite and recolours every button state; the pulse
        // image is tinted 75% of the way from white toward the secret colour.
        if (secretWin) {
            this.winButton.image.sprite = winPlanetSprite;
            ColorBlock cb = this.winButton.colors;
            Color planetColor = this.secretWinColor;
            cb.disabledColor = planetColor;
            cb.normalColor = planetColor;
            planetColor = this.secretWinHighlightColor;
            cb.pressedColor = planetColor;
            cb.highlightedColor = planetColor;
            this.winButton.colors = cb;
            this.pulseRect.GetComponent<Image>().color = Color.Lerp(Color.white, this.secretWinColor, 0.75f);
        } else if (GameState.Instance.ShouldDirectBackToMain()) {
            this.winButton.image.sprite = winPlanetSprite;
        } else {
            this.winButton.image.sprite = winNextSprite;
        }
        FadeGroupIn(this.winGroup, 1f);
        if (GameState.DEMO_MODE) {
            FadeGroupIn(this.demoWinLogoGroup, 8f);
        }
        this.pulseWinButtonRoutine = PulseWinButton();
        StartCoroutine(this.pulseWinButtonRoutine);
    }

    private IEnumerator PulseWinButton() {
        // The scale and colour captured here are the targets every pulse returns to.
        Vector3 startScale = this.pulseRect.localScale;
        Color startColor = this.pulseRect.GetComponent<Image>().color;

        // Intro pulse: shrinks from 3x to normal while fading in over 2 s.
        this.pulseRect.localScale = startScale * 3f;
        LeanTween.scale(this.pulseRect, startScale, 2f).setEase(LeanTweenType.easeOutSine);

        this.pulseRect.GetComponent<Image>().color = Util.SetAlpha(startColor, 0f);
        LeanTween.alpha(this.pulseRect, startColor.a, 2f).setEase(LeanTweenType.easeInSine); 

        yield return new WaitForSeconds(2f);

        // Repeats every 2.25 s from 1.6x scale and zero alpha.
        while (true) {
            this.pulseRect.localScale = startScale * 1.6f;
            LeanTween.scale(this.pulseRect, startScale, 2.25f).setEase(LeanTweenType.easeInOutSine);

            this.pulseRect.GetComponent<Image>().color = Util.SetAlpha(startColor, 0f);
            LeanTween.alpha(this.pulseRect, startColor.a, 2.25f).setEase(LeanTweenType.easeInSine);

            yield return new WaitForSeconds(2.25f);
        }
    }

    public void ResetWinLevel() {
        // Hides the camera button again except in demo mode, then stops the pulse loop.
        if (!GameState.DEMO_MODE) {
            FadeButtonOut(this.cameraButton, 1f);
        }
        FadeGroupOut(this.winGroup, 1f);

        if (this.pulseWinButtonRoutine != null) {
            StopCoroutine(this.pulseWinButtonRoutine);
            this.pulseWinButtonRoutine = null;
        }
    }

    public void FinishLevel(float delay = 0f) {
        // Fades the HUD over 1.25 s after the given delay.
        this.FadeOut(delay, 1.25f);
    }

    public void PlayButtonNoise() {
        this.audio.clip = this.buttonClip;
        this.audio.volume = 0.75f;
        this.audio.Play();
    }

    public void PlayConfirmSound() {
        this.audio.clip = this.confirmClip;
        this.audio.volume = 0.2f;
        this.audio.Play();
    }

    public void PlayCancelSound() {
        this.audio.clip = this.cancelClip;
        this.audio.volume = 0.25f;
        this.audio.Play();
    }

    public void PlaySelectSound() {
        this.audio.clip = this.selectClip;
        this.audio.volume = 0.1f;
        this.audio.Play();
    }

    public void PlayCameraSound() {
        this.audio.clip = this.cameraClip;
        this.audio.volume = 0.1f;
        this.audio.Play();
    }

    public void PrevLevelHold() {
        // Starts timing the hold and stops the level-name fade so the text stays up while levels
        // are stepped.
        this.levelNavHoldStartTime = Time.time;
        if (this.displayLevelRoutine != null) {
            StopCoroutine(this.displayLevelRoutine);
        }
        FadeTextIn(this.levelText, 0.5f);
        StartCoroutine(LevelNavHold_Internal(-1));
    }

    public void PrevLevelCommit() {
        StartCoroutine(PrevLevel_Internal());
    }
    
    private IEnumerator PrevLevel_Internal() {
        // The button is disabled so a second commit cannot start another load.
        this.prevButton.interactable = false;
        // A held navigation already played a sound at each step, so only a tap plays one here.
        if (!levelNavHeld) {
            PlayButtonNoise();
        }
        yield return new WaitForSeconds(0.1f);

        if (levelNavHeld) {
            // After a hold, the level index reached by stepping is loaded; a tap just goes back
            // one.
            GameState.Instance.LoadLevel(GameState.Instance.levelIndex, false);
        } else {
            GameState.Instance.PrevLevel(true);
        }
    }

    public void NextLevelHold() {
        this.levelNavHoldStartTime = Time.time;
        if (this.displayLevelRoutine != null) {
            StopCoroutine(this.displayLevelRoutine);
        }
        FadeTextIn(this.levelText, 0.5f);

        // While the skip prompt shows, holding next does not step through levels.
        if (!showingSkip) {
            StartCoroutine(LevelNavHold_Internal(1));
        }
    }

    private IEnumerator LevelNavHold_Internal(int amt) {
        // Polls each frame until the hold threshold passes, then steps once per delay, e.g. 2 s
        // into the hold the ratio is (2 - 0.5) / 1.5 = 1 and steps come every 0.06 s.
        while (true) {
            if (Time.time - this.levelNavHoldStartTime > QUICKNAV_HOLD_TIME) {
                float timeSinceStartHold = Time.time - this.levelNavHoldStartTime - QUICKNAV_HOLD_TIME;
                float ratio = Mathf.Clamp01(timeSinceStartHold / (QUICKNAV_LERP_TIME));
                float delay = Mathf.Lerp(QUICKNAV_CYCLE_TIME_START, QUICKNAV_CYCLE_TIME_END, ratio);
                this.levelNavHeld = true;

                //finish the loop if that's the end of the list
                if (!GameState.Instance.CanCycleLevel(amt)) {
                    yield break;
                }

                int prevLevelIndex = GameState.Instance.levelIndex;
                GameState.Instance.CycleLevelIndex(amt);
                // Plays a sound only when the index actually changed.
                if (prevLevelIndex != GameState.Instance.levelIndex) {
                    PlayButtonNoise();
                }
                StartCoroutine(DisplayQuickLevelName());

                yield return new WaitForSeconds(delay);
            } else {
                yield return null;
            }
        }
    }

    public void NextLevelCommit() {
        StartCoroutine(NextLevel_Internal());
    }

    private IEnumerator NextLevel_Internal() {
        this.nextButton.interactable = false;
        if (!levelNavHeld) {
            if (showingSkip) {
                PlayConfirmSound();
            } else {
                PlayButtonNoise();
            }
        }
        yield return new WaitForSeconds(0.1f);

        // With the skip prompt showing, the press skips the level, bypassing the popup when play
        // returns to the main menu.
        if (showingSkip) {
            // finish level special sequence
            LevelState.Instance.SkipLevel(bypassPopup: GameState.Instance.ShouldDirectBackToMain());
        } else if (levelNavHeld) {
            // cycle through
            GameState.Instance.LoadLevel(GameState.Instance.levelIndex, false);
        } else {
            // just move on
            GameState.Instance.NextLevel(true, true, false);
        }
    }

    public void FinishWinLevel() {
        // Disabled so the win button cannot be pressed twice.
        this.winButton.interactable = false;
        PlayConfirmSound();
        FadeGroupOut(this.winGroup, 1f);
        LevelState.Instance.FinishWinLevel(1f, bypassPopup: GameState.Instance.ShouldDirectBackToMain());
    }

    public void SkipLevelPrompt() {
        // Only the first call starts the prompt; showingSkip blocks repeats.
        if (!showingSkip) {
            showingSkip = true;
            StartCoroutine(SkipLevelPrompt_Internal());
        }
    }
    
    /// <summary>
    /// After 1 s it shows the next button and skip icon, hides the button image, fades the button
    /// group to 0.5, scales it to 1.2x and slides it in from x -0.5.
    /// </summary>
    private IEnumerator SkipLevelPrompt_Internal() {
        yield return new WaitForSeconds(1f);
        this.nextButton.gameObject.SetActive(true);
        Util.SetHighlightColor(this.nextButton, Color.white);
        this.skipIcon.gameObject.SetActive(true);

        float time = 1f;
        FadeGroupIn(this.skipIconGroup, time * 3f);
        this.nextButton.GetComponent<Image>().enabled = false;
        FadeButtonTo(this.nextButton, 0.5f, time);
        
        Vector3 defaultScale = this.nextButton.transform.localScale;
        iTween.ScaleTo(this.nextButton.gameObject, iTween.Hash("time", time, "scale", defaultScale * 1.2f, "easetype", iTween.EaseType.easeInOutQuad));
        iTween.MoveFrom(this.nextButton.gameObject, iTween.Hash("time", time, "x", -0.5f, "easetype", iTween.EaseType.easeInOutQuad));

        while (showingSkip) {
            // Alpha pulses between 0.4 and 1.0 at 2.5 rad/s while showingSkip holds.
            this.skipIconGroup.alpha = 0.7f + 0.3f * Mathf.Sin(2.5f * Time.time);
            yield return null;
        }
    }

    public bool HandleExitMenu(Vector3 worldPos) {
        if (!this.isInMenu) {
            return false;
        }

        // GetWorldCorners puts the bottom-left corner first; its y, mapped through the main
        // camera, is the line below which a tap closes the menu.
        Vector3[] corners = new Vector3[4];
        this.menuBar.GetWorldCorners(corners);
        Vector3 topLeft = Camera.main.ScreenToWorldPoint(corners[0]);

        // A tap below the bar resumes and returns false; true comes back only for a tap at or
        // above it while the menu is open.
        if (worldPos.y < topLeft.y) {
            Menu_Resume();
            return false;
        }

        return true;
    }

    private IEnumerator SetMenuTransitioning() {
        this.isMenuTransitioning = true;
        // Uses a real-time wait because the menus set Time.timeScale to 0.
        yield return StartCoroutine(Util.WaitForRealTime(0.5f));
        this.isMenuTransitioning = false;
    }

    public void Menu() {
        StartCoroutine(Menu_Internal());
    }

    private IEnumerator Menu_Internal() {
        StartCoroutine(SetMenuTransitioning());
        PlayConfirmSound();
        FadeGroupOut(this.inGameGroup, UI_FADE_TIME);
        if (LevelState.Instance.starsScore != null) {
            LevelState.Instance.starsScore.ToggleMarkers(false, UI_FADE_TIME);
        }
        FadeGroupIn(this.menuGroup, UI_FADE_TIME);
        // Waits in scaled time before pausing so the fades and marker toggle start first; isInMenu
        // becomes true only after this wait.
        yield return new WaitForSeconds(UI_FADE_TIME);
        Time.timeScale = 0f;
        this.isInMenu = true;
    }

    public void Menu_Resume() {
        this.isInMenu = false;
        StartCoroutine(SetMenuTransitioning());
        // timeScale is restored before the fades so scaled waits elsewhere work again.
        Time.timeScale = 1f;
        PlayCancelSound();
        FadeGroupIn(this.inGameGroup, UI_FADE_TIME);
        FadeGroupOut(this.menuGroup, UI_FADE_TIME);
        // Markers return only if the level is not won yet.
        if (!LevelState.Instance.HasWonLevel() && LevelState.Instance.starsScore != null) {
            LevelState.Instance.starsScore.ToggleMarkers(true, UI_FADE_TIME);
        }
    }

    public void Menu_Exit() {
        StartCoroutine(Menu_Exit_Internal());
    }

    private IEnumerator Menu_Exit_Internal() {
        this.isInMenu = false;
        StartCoroutine(SetMenuTransitioning());
        // Unpauses first, since the scaled waits below would never end at timeScale 0.
        Time.timeScale = 1f;

        FadeGroupOut(this.inGameGroup, 1f);
        FadeGroupOut(this.menuGroup, 1f);
        PlayConfirmSound();

        // Sequence: UI fades over 1 s, camera and wind fade from 0.5 s, and level select loads at
        // 2.5 s.
        yield return new WaitForSeconds(UI_FADE_TIME);

        CameraController.FadeOutCamera(2f);
        if (LevelState.Instance.IsWind()) {
            LevelState.Instance.FadeOutWind();
        }

        yield return new WaitForSeconds(2f);

        GameState.Instance.LoadLevelSelect(true);
    }

    /// <summary>
    /// Entered from the pause menu, so that menu is faded too; the game stays paused with zones,
    /// noise, smart camera and markers turned off for a clean shot.
    /// </summary>
    public void CamMenu() {
        if (GameState.DEMO_MODE) {
            return;
        }
        PlayConfirmSound();
        this.isInMenu = true;
        StartCoroutine(SetMenuTransitioning());
        FadeGroupOut(this.menuGroup, UI_FADE_TIME);
        FadeGroupOut(this.inGameGroup, UI_FADE_TIME);
        FadeGroupIn(this.camMenuGroup, UI_FADE_TIME);

        ToggleZones(false);
        LevelState.Instance.FadeOutNoiseToDefault(0f);
        LevelState.Instance.allowSmartCam = false;
        LevelState.Instance.camController.StopSmartCam();
        LevelState.Instance.starsScore.ToggleMarkers(false);
        Time.timeScale = 0f;
        this.cameraMode = true;
    }

    public void CamMenu_Resume() {
        this.isInMenu = false;
        StartCoroutine(SetMenuTransitioning());
        Time.timeScale = 1f;
        // Ends any share in progress before the menu closes.
        this.screenshotTool.StopSharing();
        PlayCancelSound();
        FadeGroupIn(this.inGameGroup, UI_FADE_TIME);
        FadeGroupOut(this.camMenuGroup, UI_FADE_TIME);

        // Zones fade back over 1 s and smart camera restarts, reversing CamMenu.
        ToggleZones(true, true, 1f);
        LevelState.Instance.FadeInNoise(UI_FADE_TIME);
        LevelState.Instance.allowSmartCam = true;
        LevelState.Instance.camController.StartSmartCam(doubleTap: false);
        if (!LevelState.Instance.HasWonLevel()) {
            LevelState.Instance.starsScore.ToggleMarkers(true, UI_FADE_TIME);
        }
        this.cameraMode = false;
    }

    public void CamMenu_TakeScreenshot() {
        if (GameState.DEMO_MODE) {
            return;
        }
        PlayButtonNoise();
        // Both the button noise and the shutter sound are played.
        PlayCameraSound();
        StartCoroutine(TakeScreenshot_Internal());
    }

    private IEnumerator TakeScreenshot_Internal() {
        // Hides the camera menu so it is not captured, waits for the capture, flashes for 0.2 real
        // seconds, restores the menu, then waits for sharing.
        this.camMenuGroup.gameObject.SetActive(false);
        yield return StartCoroutine(this.screenshotTool.TakeScreenshot());

        SpriteRenderer screenFlash = Instantiate(screenFlashPrefab);
        yield return StartCoroutine(Util.WaitForRealTime(0.2f));
        Destroy(screenFlash.gameObject);
        FadeGroupIn(this.camMenuGroup, UI_FADE_TIME);

        yield return StartCoroutine(this.screenshotTool.Share());
    }

    public void ShowTreenglishEffect(Vector3 pos) {
        this.treenglishEffect.gameObject.SetActive(true);
        this.treenglishEffect.transform.position = pos;
        this.treenglishEffect.Play();
    }

    /// <summary>
    /// The x Euler angle is angle - 90 wrapped into ±180, e.g. 300 gives 210, which becomes -150.
    /// </summary>
    public void UpdateTreenglishEffect(float angle, float height, float english) {
        Vector3 angles = new Vector3(-90f, -90f, 0f);
        angles.x = Mathf.DeltaAngle(0f, angle - 90f);
        this.treenglishEffect.transform.eulerAngles = angles;

        ParticleSystem.MainModule main = this.treenglishEffect.main;
        // A height of 0–1 maps to 0–3 s of particle lifetime.
        main.startLifetime = Mathf.Lerp(0f, 3f, height);

        this.windZoneAngles = Vector3.zero;
        // flipped
        this.windZoneAngles.x = Mathf.Lerp(-90f, 90f, english);
        this.treenglishWindZoneTransform.localRotation = Quaternion.Euler(this.windZoneAngles);

        // Restarts the system so the new lifetime and rotation apply at once.
        this.treenglishEffect.Stop();
        this.treenglishEffect.Play();
    }

    public void HideTreenglishEffect() {
        this.treenglishEffect.Stop();
        this.treenglishEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Multiplies the Y scale by the screen ratio over 0.75, e.g. 1920x1080 gives 1.778 / 0.75 ≈
    /// 2.37 times the current value.
    /// </summary>
    private void FixAspectRatio(Transform t) {
        float screenRatio = ((float)Screen.width / (float)Screen.height);

        float targetRatio = 0.75f;
        Util.SetScaleY(t, t.localScale.y * (1f / targetRatio) * screenRatio);
    }

    public void ToggleNavButtons(bool value) {
    }

    public void TrySkip() {
        // Only skippable cutscenes react, and the intro level cannot be skipped until it has been
        // completed or skipping is allowed.
        if (!LevelState.Instance.isCutsceneSkippable) {
            return;
        }

        if (GameState.Instance.IsFirstLevel() && !GameState.Instance.IsLevelCompleted(-1) && !GameState.allowSkipIntroLevel) {
            return;
        }

        // Each press starts a new TrySkip_Internal, which acts on the current confirm state.
        this.trySkipRoutine = TrySkip_Internal();
        StartCoroutine(this.trySkipRoutine);
    }

    private IEnumerator TrySkip_Internal() {
        // A press in state 2 confirms and hides the prompt; a press in state 0 shows it, accepts a
        // confirm from 0.66 s for 3 s, then fades it over 1 s back to state 0; presses in states 1
        // or 3 do nothing.
        if (skipCutsceneConfirmMode == 2) {
            skipCutsceneConfirmMode = 3;
            FadeGroupOut(this.cutsceneGroup, 0.5f);
            StopCoroutine(this.trySkipRoutine);
            yield break;
        } else if (skipCutsceneConfirmMode == 0) {
            skipCutsceneConfirmMode = 1;
            FadeGroupIn(this.cutsceneGroup, 1f);
            yield return new WaitForSeconds(0.66f);
            skipCutsceneConfirmMode = 2;
            yield return new WaitForSeconds(3f);
            skipCutsceneConfirmMode = 1;
            FadeGroupOut(this.cutsceneGroup, 1f);
            yield return new WaitForSeconds(1f);
            skipCutsceneConfirmMode = 0;
        }
    }

    public bool ShouldSkipCutscene() {
        return skipCutsceneConfirmMode == 3;
    }

    public void ClearSkipCutscene() {
        skipCutsceneConfirmMode = 0;
    }

    public void SetSkipCutsceneLight() {
        // White and black icons at half alpha, for dark and light backgrounds.
        this.skipCutsceneIcon.color = new Color(1f, 1f, 1f, 0.5f);
    }

    public void SetSkipCutsceneDark() {
        this.skipCutsceneIcon.color = new Color(0f, 0f, 0f, 0.5f);
    }

    public void ShowLoadingScreen() {
        this.loadingScreenGroup.gameObject.SetActive(true);
    }

    public void ShowPopupMessage(string text, float time = 3f) {
        StartCoroutine(ShowPopupMessage_Internal(text, time));
    }

    /// <summary>
    /// Fades in over 0.5 s, stays for the given time in scaled seconds, then fades out over 0.5 s.
    /// </summary>
    private IEnumerator ShowPopupMessage_Internal(string text, float time) {
        this.popupMessageText.text = text;
        FadeGroupIn(this.popupMessageGroup, 0.5f);
        yield return new WaitForSeconds(time);
        FadeGroupOut(this.popupMessageGroup, 0.5f);
    }

    /// <summary>
    /// The Text's GameObject must carry a CanvasGroup; the Fade...Text and Fade...Button helpers
    /// all fetch one.
    /// </summary>
    private void FadeTextIn(Text text, float time = 1f) {
        CanvasGroup group = text.GetComponent<CanvasGroup>();
        FadeGroupIn(group, time);
    }

    private void FadeButtonIn(Button button, float time = 1f) {
        CanvasGroup group = button.GetComponent<CanvasGroup>();
        FadeGroupIn(group, time);
    }

    // fade when screen pauses too
    public void FadeGroupIn(CanvasGroup group, float time = 1f) {
        StartCoroutine(FadeGroupIn_Internal(group, time));
    }

    // fade when screen pauses too
    private IEnumerator FadeGroupIn_Internal(CanvasGroup group, float time = 1f) {
        // Activates the group and starts from alpha 0 even if it was already visible.
        group.gameObject.SetActive(true);
        group.alpha = 0;
        while (group.alpha < 1) {
            // Uses unscaled time so fades run while paused; with captureFramerate set, deltaTime
            // is fixed per frame, so recorded frames fade evenly, e.g. time 0.5 at 60 fps takes
            // about 30 frames.
            group.alpha = Mathf.Clamp01(group.alpha + ((Time.captureFramerate > 0 ? Time.deltaTime : Time.unscaledDeltaTime) / time));
            yield return null;
            // Stops quietly if the group was destroyed during the fade.
            if (group == null) {
                yield break;
            }
        }

        // The group becomes interactable only once it is fully opaque.
        group.interactable = true;
    }

    private void FadeTextOut(Text text, float time = 1f) {
        CanvasGroup group = text.GetComponent<CanvasGroup>();
        FadeGroupOut(group, time);
    }

    private void FadeButtonOut(Button button, float time = 1f) {
        CanvasGroup group = button.GetComponent<CanvasGroup>();
        FadeGroupOut(group, time);
    }

    public void FadeGroupOut(CanvasGroup group, float time = 1f) {
        // An invisible group needs no fade-out, and the check also avoids starting a coroutine for
        // it.
        if (group.alpha == 0) {
            return;
        }

        StartCoroutine(FadeGroupOut_Internal(group, time));
    }

    private IEnumerator FadeGroupOut_Internal(CanvasGroup group, float time = 1f) {
        // Input is blocked as soon as the fade-out starts; the GameObject is deactivated once
        // alpha reaches 0.
        group.interactable = false;
        while (group.alpha > 0) {
            group.alpha = Mathf.Clamp01(group.alpha - ((Time.captureFramerate > 0 ? Time.deltaTime : Time.unscaledDeltaTime) / time));
            yield return null;
            if (group == null) {
                yield break;
            }
        }

        group.gameObject.SetActive(false);
    }

    private void FadeTextTo(Text text, float alpha, float time = 1f) {
        CanvasGroup group = text.GetComponent<CanvasGroup>();
        FadeGroupTo(group, alpha, time);
    }

    private void FadeButtonTo(Button button, float alpha, float time = 1f) {
        CanvasGroup group = button.GetComponent<CanvasGroup>();
        FadeGroupTo(group, alpha, time);
    }

    private void FadeGroupTo(CanvasGroup group, float alpha, float time = 1f) {
        // A group already at the target alpha is left alone.
        if (group.alpha == alpha) {
            return;
        }

        StartCoroutine(FadeGroupTo_Internal(group, alpha, time));
    }

    private IEnumerator FadeGroupTo_Internal(CanvasGroup group, float alpha, float time = 1f) {
        // Activates the group, steps alpha toward the target with unscaled time, then sets the
        // exact target at the end.
        group.gameObject.SetActive(true);
        float startAlpha = group.alpha;
        for (float t = 0; t <= time; t += Time.unscaledDeltaTime) {
            group.alpha = Mathf.Lerp(startAlpha, alpha, t);
            yield return null;
        }
        group.alpha = alpha;
    }

    public void ShowMessage(string _text, float time = 0f) {
        this.messageText.enabled = true;
        this.messageText.text = _text;

        // Cancels a pending hide so a new message is not cut short by an older timer.
        if (this.hideMessageEnumerator != null) {
            StopCoroutine(this.hideMessageEnumerator);
        }

        FadeTextIn(this.messageText, 0.5f);

        // A time of 0 leaves the message up until HideMessage is called.
        if (time > 0f) {
            HideMessage(time);
        }
    }

    public void HideMessage(float time = 0f) {

        this.hideMessageEnumerator = HideMessage_Internal(time);
        StartCoroutine(this.hideMessageEnumerator);
    }

    /// <summary>
    /// Waits in scaled time, fades over 0.5 s, then disables the text.
    /// </summary>
    private IEnumerator HideMessage_Internal(float time = 0f) {
        yield return new WaitForSeconds(time);

        FadeTextOut(this.messageText, 0.5f);

        yield return new WaitForSeconds(0.5f);

        this.messageText.enabled = false;
    }

    public void ToggleDebugScore() {
        // Shows or hides the debug score text to match the global flag.
        this.scoreDebugText.gameObject.SetActive(GameState.debugScore);
    }

    /// <summary>
    /// Start clears the flag, so the first call after Start hides the HUD.
    /// </summary>
    public void ToggleHUD() {
        // Flips the flag then applies it, so true means the HUD is hidden.
        disableHUD = !disableHUD;
        ToggleHUD(!disableHUD);
    }

    /// <summary>
    /// Sets alpha and interactable directly with no fade and does not change the active state, so a
    /// group deactivated by FadeGroupOut stays inactive.
    /// </summary>
    public void ToggleHUD(bool on) {
        if (on) {
            this.inGameGroup.alpha = 1f;
            this.inGameGroup.interactable = true;
        } else {
            this.inGameGroup.alpha = 0f;
            this.inGameGroup.interactable = false;
        }
    }
}
