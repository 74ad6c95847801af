/*
 * Drives a 2D orthographic camera. It plays an intro move from a CameraStart marker, runs a smart
 * camera that follows the total tree bounds, and lets the player pan and zoom by hand. Manual
 * input switches the smart camera off for a delay that grows with use. LateUpdate runs the smart
 * follow and then counts that delay down on frames with no manual input. GetTargetCameraBounds
 * pads and projects the tree bounds, blends them with the previous target and averages recent
 * results, and UpdateSmartCamera eases position and size toward that average. Intro, outro and
 * zoom moves use iTween and LeanTween, and set isInPreview or allowZoomingOnly to hold off input
 * and the smart camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CameraController : LittleMissBehaviour
{
    /// <summary>
    /// Manual zoom limits on orthographic size; the META pair replaces them when
    /// LevelState.Instance.isMeta is set.
    /// </summary>
    public static float MIN_SIZE = 1.5f;
    public static float MAX_SIZE = 8.0f;

    public static float MIN_SIZE_META = 0.5f;
    public static float MAX_SIZE_META = 50.0f;

    /// <summary>
    /// Returned by GetDefaultSize; it is the reference size for marker scaling, pan speed and
    /// GetSizeRatio.
    /// </summary>
    private const float DEFAULT_SIZE = 3.5f;
    private const float PHONE_DEFAULT_SIZE_RATIO = 0.66f;

    public const float DEFAULT_BG_SIZE = 0.684f;
    public const float MAX_SMARTCAM_SIZE = 8.0f;
    public const float MAX_SMARTCAM_SIZE_PHONE = 6.0f;
    public const float DEFAULT_Z = -10.0f;

    /// <summary>
    /// Ranges for the smart camera restart delay after manual input; GetRestartSmartCamTimer picks
    /// a value inside each pair by use count.
    /// </summary>
    private const float RESTART_SMARTCAM_DELAY = 5.0f;
    private const float RESTART_SMARTCAM_DELAY_PHONE = 7.0f;
    private const float RESTART_SMARTCAM_MAX_DELAY = 10.0f;
    private const float RESTART_SMARTCAM_MAX_DELAY_PHONE = 15.0f;
    /// <summary>
    /// Once the level use count reaches this, CanStartSmartCam refuses to start the smart camera.
    /// </summary>
    private const int NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM = 10;

    private const float NARROW_ASPECT_RATIO = 0.6f; // iPhone 16:9
    private static float DEFAULT_ASPECT_RATIO = 0.75f; // iPad 4:3

    /// <summary>
    /// Length of the target bounds ring buffer that GetAverageTargetBounds averages.
    /// </summary>
    private const int NUM_FRAMES_TO_AVG_BOUNDS = 30;
    /// <summary>
    /// Start multiplier on smart camera smooth times; it decays toward 1 each frame, so the camera
    /// eases in slowly at first, and a double tap starts with the smaller value.
    /// </summary>
    private const float SMART_CAM_START_SMOOTHING_FACTOR = 5.0f;
    private const float SMART_CAM_START_SMOOTHING_FACTOR_DOUBLETAP = 2.0f;

    public bool allowCamPanBelowStart = false; // for flying games where player needs to look below level

    /// <summary>
    /// Clamp region for the camera centre during manual input, set in Start by level type.
    /// </summary>
    private Bounds LEVEL_BOUNDS = new Bounds ();
    /// <summary>
    /// Replace the bottom and top buffers once the level is won, giving more room above and below
    /// the trees.
    /// </summary>
    private float BOUNDS_BUFFER_BOTTOM_WIN = 2.0f;
    private float BOUNDS_BUFFER_TOP_WIN = 1.3f;
    /// <summary>
    /// Padding added on each side of the tree bounds when building the smart camera target.
    /// </summary>
    public float BOUNDS_BUFFER_LEFT = 0.8f;
    public float BOUNDS_BUFFER_RIGHT = 0.8f;
    public float BOUNDS_BUFFER_BOTTOM = 0.7f;
    public float BOUNDS_BUFFER_TOP = 0.8f;

    public bool doCameraOffsetOnAndroid = true; // if we're on android, offset by 0.5f

    /// <summary>
    /// Negative means unset. A non-negative min override replaces defaultSize as the smart camera
    /// floor, and a positive max override replaces the device cap.
    /// </summary>
    public float defaultMinSizeOverride = -1.0f;
    public float maxSmartCamSizeOverridePhone = -1.0f;

    /// <summary>
    /// -1 marks no start size; it is set from the CameraStart scale or from the narrow screen
    /// preview rule.
    /// </summary>
    private float startSize = -1.0f;
    private float defaultSize;

    [Range(-2,2)]
    [HideInInspector]
    public float maxShrinkPerSec;

    /// <summary>
    /// Drag origin on screen and camera position at that moment; UpdatePanning offsets from these
    /// rather than adding up per-frame deltas.
    /// </summary>
    private Vector3 dragStartPos;
    private Vector3 cameraDragStartPos;
    private Vector3 defaultPos;
    private bool isPanning = false;

    /// <summary>
    /// The smart follow runs in LateUpdate only while this is set.
    /// </summary>
    private bool smartCamActive = true;
    /// <summary>
    /// SmoothDamp velocity state shared by the smart follow and the lost-level return, so motion
    /// carries over between them.
    /// </summary>
    private Vector3 moveVelocity = Vector3.zero;
    private float zoomVelocity;
    /// <summary>
    /// Set by ManualZoomCamera and cleared at the end of LateUpdate, so it marks zoom input within
    /// the current frame.
    /// </summary>
    private bool manualZooming = false;

    [Range(0,10)]
    [HideInInspector]
    public float lookAheadTime = 2.0f;
    [Range(0, 10)]
    [HideInInspector]
    public float blendFactorBetweenOldAndNewTargetBounds = 1.5f;
    /// <summary>
    /// Last frame's tree bounds, used to get edge velocity; a zero size means there is no previous
    /// frame.
    /// </summary>
    private Bounds prevTotalTreeBounds = new Bounds();

    /// <summary>
    /// Holds up to 30 recent targets; once full, slots are overwritten by frame count.
    /// </summary>
    private List<Bounds> targetBoundsRingBuffer = new List<Bounds>(NUM_FRAMES_TO_AVG_BOUNDS);
    private Bounds prevTargetBounds = new Bounds();

    private CameraStart cameraStart = null;
    private CameraEnd cameraEnd = null;
    private CameraOriginOverride camOriginOverride = null;

    /// <summary>
    /// Set during intro and outro moves; it blocks the smart camera from starting.
    /// </summary>
    private bool isInPreview = false;

    [HideInInspector]
    public List<CameraFocusPoint> cameraFocusPoints;

    private static bool debug = false;

    // smart cam
    [HideInInspector]
    public int timesUsedManualCamThisLevel = 0;
    /// <summary>
    /// Seconds left before the smart camera restarts; refilled on every frame with manual input.
    /// </summary>
    private float restartSmartCamTimer = 0.0f;
    private float smartCamStartSmoothingFactor = SMART_CAM_START_SMOOTHING_FACTOR;
    public void ToggleDebug()
    {
        debug = !debug;
    }

    /// <summary>
    /// Awake runs before Start, so defaultSize already reflects the screen aspect when Start tweens
    /// toward it.
    /// </summary>
    void Awake()
    {
        SetInitialSize ();
    }

    // Use this for initialization
    void Start()
    {
        // Ground levels reach 4 units below groundPosY, the CivEnding scene reaches higher, meta
        // levels span 200 units each way, and other levels use a fixed box.
        if (LevelState.Instance.isGround)
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15.0f, LevelState.Instance.groundPosY - 4.0f, 0.0f), new Vector3(15.0f, 25.0f, 0.0f));
        }
        else if (SceneManager.GetActiveScene().name == "CivEnding")
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15.0f, -10.0f, 0.0f), new Vector3(15.0f, 40.0f, 0.0f));
        }
        else if (LevelState.Instance.isMeta)
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-100.0f, -100.0f, 0.0f), new Vector3(100.0f, 100.0f, 0.0f));
        }
        else
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15.0f, -10.0f, 0.0f), new Vector3(15.0f, 25.0f, 0.0f));
        }

        defaultPos = transform.position;
        // Every target position in this class uses DEFAULT_Z for depth.
        defaultPos.z = DEFAULT_Z;

        cameraStart = GetCameraStart ();
        cameraEnd = FindObjectOfType<CameraEnd>();
        camOriginOverride = FindObjectOfType<CameraOriginOverride>();
        if (camOriginOverride != null)
        {
            // An override origin applies on every device unless it is flagged phone only, in which
            // case it applies only on phones.
            if (camOriginOverride.iPhoneOnly == false || (camOriginOverride.iPhoneOnly && Util.IsPhone()))
            {
                defaultPos = new Vector3(camOriginOverride.transform.position.x, camOriginOverride.transform.position.y, DEFAULT_Z);
            }
        }
        // When the screen is not widescreen and the flag is set, the origin is lowered half a unit
        // and the camera is moved there at once.
        if (GameState.Instance.IsWidescreen() == false && doCameraOffsetOnAndroid)
        {
            defaultPos.y -= 0.5f;
            camera.transform.position = defaultPos;
        }

        // camera start
        if (GameState.isRestart == false && cameraStart != null)
        {
            // Start size scales with the marker's x scale: a scale of 2.7 gives the default 3.5,
            // and 5.4 gives 7.0. Meta levels record the size but play no intro.
            startSize = cameraStart.transform.localScale.x / 2.7f * GetDefaultSize();
            if (LevelState.Instance.isMeta == false)
            {
                StartCoroutine(CamIntro(cameraStart.transform.position, startSize));
            }
        }
        else if (startSize != -1.0f)
        {
            // Reached on a restart or without a marker, when SetInitialSize set a preview size:
            // the camera starts at that size and zooms to defaultSize over four seconds.
            float tweenTime = 4.0f;
            camera.orthographicSize = startSize;
            ZoomCameraOverTime(defaultSize, tweenTime);
        }
        else if (camOriginOverride != null && camOriginOverride.iPhoneOnly == false)
        {
            // Otherwise only an override that applies on every device moves the camera straight to
            // its origin.
            camera.transform.position = defaultPos;
        }

        // Cutscenes, a disabled smart camera, the intro preview, level finishing, the main menu or
        // heavy manual use all leave the smart camera off.
        if (CanStartSmartCam(true) == false)
        {
            StopSmartCam ();
        }
    }

    private CameraStart GetCameraStart()
    {
        // After the game is finished, a CameraStart_GameFinished marker is preferred; otherwise
        // the first plain marker is used, and null is returned when only finished markers exist.
        CameraStart[] camStarts = FindObjectsOfType<CameraStart>();

        if (camStarts.Length == 0)
        {
            return null;
        }

        if (GameState.Instance.HasFinishedGame())
        {
            foreach (CameraStart cs in camStarts)
            {
                if (cs is CameraStart_GameFinished && GameState.Instance.HasFinishedGame() == true)
                {
                    return cs;
                }
            }
        }

        foreach (CameraStart cs in camStarts)
        {
            if (cs is CameraStart_GameFinished == false)
            {
                return cs;
            }
        }

        return null;
    }

    private void SetInitialSize()
    {
        // Narrow screens may rescale the background through UpdateSize and may get a larger
        // preview start size.
        if (IsNarrowAspectRatio())
        {
            if (LevelState.Instance.allowAspectRatioResizePermanent)
            {
                UpdateSize();
            }
            if (LevelState.Instance.allowAspectRatioResizePreview)
            {
                // Scales by 0.75 over the aspect: at 9:16 (0.5625) a size of 3.5 becomes about
                // 4.67, which shows the same world width as a 4:3 screen.
                startSize = (Camera.main.orthographicSize * DEFAULT_ASPECT_RATIO) / GetAspectRatio();
            }
        }

        // The size the camera has here becomes the default that intros zoom to and the smart
        // camera floor.
        defaultSize = camera.orthographicSize;
    }

    /// <summary>
    /// Replaces the targets used by the intro, the lost-level return and the smart camera floor;
    /// depth is forced to DEFAULT_Z.
    /// </summary>
    public void SetDefaults(float size, Vector3 _defaultPos)
    {
        defaultSize = size;
        defaultPos = _defaultPos;
        defaultPos.z = DEFAULT_Z;
    }

    /// <summary>
    /// Jumps to the marker, holds, then moves and zooms to the defaults. Input is limited to
    /// zooming for the whole coroutine, and the preview flag stays set until the move ends.
    /// </summary>
    private IEnumerator CamIntro(Vector3 startPos, float _startSize)
    {
        isInPreview = true;
        allowZoomingOnly = true;
        StopSmartCam();

        transform.position = new Vector3(startPos.x, startPos.y, DEFAULT_Z);
        camera.orthographicSize = _startSize;

        if (cameraStart.holdTime > 0.0f)
        {
            yield return new WaitForSeconds(cameraStart.holdTime);
        }

        // Without an override, move time grows from 2 s to 4 s as distance goes from 1.5 to 10
        // units; at 5.75 units it is 3 s, and the zoom takes about 4.98 s, so the zoom ends after
        // the move.
        float time = cameraStart.transitionTimeOverride > 0.0f ? cameraStart.transitionTimeOverride : Mathf.Lerp(2.0f, 4.0f, Mathf.InverseLerp(1.5f, 10.0f, Vector2.Distance(defaultPos, startPos)));
        float zoomTime = time * 1.66f;
        if (cameraStart.zoomTimeOverride > 0)
        {
            zoomTime = cameraStart.zoomTimeOverride;
        }
        ZoomCameraOverTime(defaultSize, zoomTime);
        iTween.MoveTo(gameObject, iTween.Hash("position", defaultPos, "time", time, "easetype", iTween.EaseType.easeInOutSine));
        // Waits only for the move; the longer zoom tween keeps running after the flags clear.
        yield return new WaitForSeconds(time);

        allowZoomingOnly = false;
        isInPreview = false;
    }

    public void CamOutro()
    {
        // Plays the CameraEnd move unless the game is finished and the constellation is shown; in
        // that case the default outro runs.
        if (cameraEnd != null && (GameState.Instance.HasFinishedGame() == false || GameState.showConstellation == false))
        {
            float endSize = cameraEnd.transform.localScale.x / 2.7f * GetDefaultSize();
            StartCoroutine(CamOutro_Internal(cameraEnd.transform.position, endSize));
        }
        else
        {
            StartCoroutine(DefaultCamOutro());
        }
    }

    /// <summary>
    /// Turns the smart camera back on through the double-tap path, blocks manual input for two
    /// seconds, then allows only zooming for two more.
    /// </summary>
    private IEnumerator DefaultCamOutro()
    {
        if (smartCamActive == false)
        {
            StartSmartCam(true);
        }

        // Saves and restores the level setting so the outro leaves manual input as it found it.
        bool defaultVal = LevelState.Instance.allowManualPanZoom;
        LevelState.Instance.allowManualPanZoom = false;
        yield return new WaitForSeconds(2.0f);
        LevelState.Instance.allowManualPanZoom = defaultVal;
        allowZoomingOnly = true;
        yield return new WaitForSeconds(2.0f);
        allowZoomingOnly = false;
    }

    private IEnumerator CamOutro_Internal(Vector3 endPos, float endSize)
    {
        isInPreview = true;
        StopSmartCam();

        endPos = new Vector3(endPos.x, endPos.y, DEFAULT_Z);
        bool defaultVal = LevelState.Instance.allowManualPanZoom;
        LevelState.Instance.allowManualPanZoom = false;

        // Outro time spans 3 s to 6 s over the same distance range; at 5.75 units it is 4.5 s,
        // with a 7.875 s zoom.
        float time = cameraEnd.transitionTimeOverride > 0.0f ? cameraEnd.transitionTimeOverride : Mathf.Lerp(3.0f, 6.0f, Mathf.InverseLerp(1.5f, 10.0f, Vector2.Distance(defaultPos, endPos)));
        float zoomTime = time * 1.75f;
        if (cameraEnd.zoomTimeOverride > 0)
        {
            zoomTime = cameraEnd.zoomTimeOverride;
        }
        ZoomCameraOverTime(endSize, zoomTime);
        iTween.MoveTo(gameObject, iTween.Hash("position", endPos, "time", time, "easetype", iTween.EaseType.easeInOutSine));
        // Time is split 25/50/25: manual input is blocked for the first quarter, limited to
        // zooming for the middle half, and the preview flag clears after the last quarter.
        yield return new WaitForSeconds(time * 0.25f);
        LevelState.Instance.allowManualPanZoom = defaultVal;

        allowZoomingOnly = true;
        yield return new WaitForSeconds(time * 0.5f);
        allowZoomingOnly = false;
        yield return new WaitForSeconds(time * 0.25f);
        isInPreview = false;
    }

    public bool CanPanZoom()
    {
        // Manual input is off when the level disallows it, during cutscenes, and while the level
        // is finishing unless the GUI camera mode is on.
        if (LevelState.Instance.allowManualPanZoom == false || LevelState.Instance.isCutscene || (LevelState.Instance.IsFinishingLevel() && GameGUI.Instance.cameraMode == false))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Records a fixed drag origin for UpdatePanning; each call counts as one manual use.
    /// </summary>
    public void StartPanning(Vector3 startPos)
    {
        if (allowZoomingOnly)
        {
            return;
        }
        dragStartPos = startPos;
        cameraDragStartPos = transform.position;
        isPanning = true;

        UsedManualCam();
    }

    private bool allowZoomingOnly = false; // for cam intro and outro

    public void UpdatePanning(Vector3 currPos)
    {
        if (allowZoomingOnly)
        {
            return;
        }

        if (isPanning == false)
        {
            return;
        }

        // Dragging stops the smart camera and cancels any LeanTween or iTween motion on this
        // object, so no running tween moves the camera during the drag.
        if (smartCamActive)
        {
            StopSmartCam();
        }
        LeanTween.cancel(gameObject);
        iTween.Stop(gameObject);

        // Drag is measured in screen widths and scaled by 768, so pan speed does not depend on
        // pixel resolution.
        Vector3 delta = (currPos - dragStartPos) / (float)Screen.width;

        // Pan speed grows with size. At size 3.5, a half-screen drag gives 0.5 × 768 × 0.3 × 0.033
        // ≈ 3.8 world units. Lerp clamps, so sizes above the default keep the 0.3 factor; meta
        // levels scale up to 2.0 by size over 50.
        Vector3 newPos = delta * 768.0f * Mathf.Lerp(0.1f, 0.3f, camera.orthographicSize / GetDefaultSize());
        if (LevelState.Instance.isMeta)
        {
            newPos = delta * 768.0f * Mathf.Lerp(0.1f, 2.0f, camera.orthographicSize / MAX_SIZE_META);
        }

        newPos *= 0.033f;

        // Subtracting moves the camera opposite to the drag, so the scene follows the pointer.
        camera.transform.position = cameraDragStartPos - newPos;
    }

    public void StopPanning()
    {
        isPanning = false;
    }

    /// <summary>
    /// A positive amount shrinks the size, zooming in. Zooming in stops once the size is at or
    /// below the minimum, while zooming out still works.
    /// </summary>
    public void ManualZoomCamera(Vector3 zoomTowards, float amount)
    {
        if (amount > 0.0f && Camera.main.orthographicSize <= GetMinSize())
        {
            return;
        }

        StopSmartCam();
        iTween.StopByName(gameObject, "camZoomTween");
        manualZooming = true;
        // The first level caps zoom-out at 3.0. If the camera is already larger, its current size
        // becomes the cap, so the clamp does not snap it smaller.
        float maxSize = GameState.Instance.IsFirstLevel() ? 3.0f : MAX_SIZE;
        if (LevelState.Instance.isMeta)
        {
            maxSize = MAX_SIZE_META;
        }
        if (Camera.main.orthographicSize > maxSize)
        {
            maxSize = Camera.main.orthographicSize;
        }
        Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - amount, GetMinSize(), maxSize);
    }

    /// <summary>
    /// Keeps the camera centre inside LEVEL_BOUNDS, narrowed by Util.Extents(camera) on each side.
    /// </summary>
    private Vector3 ClampCameraPosToLevelBounds(Vector3 pos)
    {
        pos.x = Mathf.Clamp(pos.x, LEVEL_BOUNDS.min.x + Util.Extents(camera).x, LEVEL_BOUNDS.max.x - Util.Extents(camera).x);
        pos.y = Mathf.Clamp(pos.y, LEVEL_BOUNDS.min.y + Util.Extents(camera).y, LEVEL_BOUNDS.max.y - Util.Extents(camera).y);
        return pos;
    }

    /// <summary>
    /// The global count rises once per level, on the first use; the level count rises on every use
    /// and drives restart delays and the disable limit.
    /// </summary>
    public void UsedManualCam()
    {
        if (timesUsedManualCamThisLevel == 0)
        {
            GameState.numTimesUsedManualCam++;
        }
        ++timesUsedManualCamThisLevel;
    }

    /// <summary>
    /// Clamping to level bounds happens only during manual input, so the smart follow is never
    /// clamped.
    /// </summary>
    void Update()
    {
        if (CanPanZoom() == false)
        {
            isPanning = false;
            return;
        }

        if (manualZooming || isPanning)
        {
            (camera as Camera).transform.position = ClampCameraPosToLevelBounds((camera as Camera).transform.position);
        }
    }

    /// <summary>
    /// LateUpdate runs after input is handled in Update, so a frame with manual input refills the
    /// restart delay and idle frames count it down.
    /// </summary>
    void LateUpdate()
    {
        if (smartCamActive)
        {
            UpdateSmartCamera();
        }
        UpdateSize();

        if (manualZooming || isPanning)
        {
            manualZooming = false;
            // Manual input this frame refills the restart delay; trailer levels use half a second
            // instead.
            restartSmartCamTimer = GetRestartSmartCamTimer();
            if (LevelState.Instance.isTrailer)
            {
                restartSmartCamTimer = 0.5f;
            }
        }
        else if (smartCamActive == false && CanStartSmartCam(false))
        {
            // The countdown runs only while the smart camera is off and allowed to start; passing
            // false also stops it once the level is won.
            restartSmartCamTimer -= Time.deltaTime;
            if (restartSmartCamTimer <= 0.0f)
            {
                restartSmartCamTimer = 0.0f;
                StartSmartCam();
            }
        }
    }

    private float GetRestartSmartCamTimer()
    {
        // lerp = (uses − 3)/7, clamped by Mathf.Lerp. Up to 3 uses give 5 s (7 s on phones), 6
        // uses give about 7.1 s (10.4 s), and 10 or more give 10 s (15 s).
        float lerp = (timesUsedManualCamThisLevel - 3) / 7.0f;
        if (Util.IsPhone())
        {
            return Mathf.Lerp(RESTART_SMARTCAM_DELAY_PHONE, RESTART_SMARTCAM_MAX_DELAY_PHONE, lerp);
        }
        return Mathf.Lerp(RESTART_SMARTCAM_DELAY, RESTART_SMARTCAM_MAX_DELAY, lerp);
    }

    /// <summary>
    /// Scales the level count down and truncates: with the default 0.33, 10 uses become 3 and 7
    /// uses become 2.
    /// </summary>
    public void ResetTimesUsedManualCam(float ratio = 0.33f)
    {
        if (timesUsedManualCamThisLevel == 0)
        {
            return;
        }

        timesUsedManualCamThisLevel = (int)(ratio * (float)timesUsedManualCamThisLevel);
    }

    /// <summary>
    /// Eases position toward the centre of the averaged target and size toward a value that fits
    /// it; smoothing is slowest when the target sits inside the view.
    /// </summary>
    private void UpdateSmartCamera()
    {
        // if they lost the level, we want to go back to their defaults
        if (LevelState.Instance.lostLevel)
        {
            // After a loss the camera returns to its defaults. Position smooth time runs from 2 s
            // to 3 s as distance reaches 15 units, and size time falls from 2 s to 1 s as the size
            // gap reaches 3.
            float dist = Vector2.Distance(camera.transform.position, defaultPos);
            float lostSmoothTime = Mathf.Lerp(2, 3, dist / 15.0f);

            camera.transform.position = Vector3.SmoothDamp(camera.transform.position, defaultPos, ref moveVelocity, lostSmoothTime);

            float sizeDist = Mathf.Abs(camera.orthographicSize - defaultSize);
            float zoomTime = Mathf.Lerp(2.0f, 1.0f, sizeDist / 3.0f);

            camera.orthographicSize = Mathf.SmoothDamp(camera.orthographicSize, defaultSize, ref zoomVelocity, zoomTime);

            return;
        }

        float smoothDelta = 0.0f;
        // Pulls the start factor toward 1, so smooth times shrink from their start values to the
        // base values.
        smartCamStartSmoothingFactor = Mathf.SmoothDamp(smartCamStartSmoothingFactor, 1.0f, ref smoothDelta, 0.25f);

        Bounds totalTreeBounds = GameState.Instance.GetTotalTreeBounds();

        float deltaTime = Time.deltaTime;
        // With no tree bounds there is nothing to follow; a zero frame time is skipped because
        // GetTargetCameraBounds divides by it.
        if (totalTreeBounds.size == Vector3.zero || deltaTime == 0)
        {
            return;
        }

        Bounds targetCamBounds = GetTargetCameraBounds(totalTreeBounds);
        // Stored after the target is built, because GetTargetCameraBounds compares against last
        // frame's bounds.
        prevTotalTreeBounds = totalTreeBounds;

        if (debug)
        {
            Util.DrawRect(totalTreeBounds, Color.blue, 0.0f);
            Util.DrawDiamond(totalTreeBounds.center, 0.05f, Color.blue, 0.0f);
            Util.DrawRect(targetCamBounds, Color.red, 0.0f);
            Util.DrawDiamond(targetCamBounds.center, 0.05f, Color.red, 0.0f);
        }

        // Viewport coordinates run from 0 to 1 across the view, so values outside that range show
        // how far the target spills past each edge.
        Vector3 boundsMinScreen = Camera.main.WorldToViewportPoint(targetCamBounds.min);
        Vector3 boundsMaxScreen = Camera.main.WorldToViewportPoint(targetCamBounds.max);
        Vector3 idealCamPos = new Vector3(targetCamBounds.center.x, targetCamBounds.center.y, camera.transform.position.z);
        float smoothTime = 2.0f * smartCamStartSmoothingFactor;

        // lerp is the largest spill past any edge, and t reaches 1 at 0.3 of the view. A fully
        // inside target gives a 10 s smooth time and a far-outside one gives 2 s times the start
        // factor; a 0.15 spill with factor 1 gives 6 s.
        float lerp = Mathf.Max(Mathf.Max(-boundsMinScreen.x, -boundsMinScreen.y), Mathf.Max((boundsMaxScreen.x - 1), (boundsMaxScreen.y - 1)));
        float t = Mathf.InverseLerp(0.0f, 0.3f, lerp);
        float maxSmoothTime = Mathf.Lerp(10.0f, smoothTime, t);

        // Won levels move half again slower.
        if (LevelState.Instance.HasWonLevel())
        {
            maxSmoothTime *= 1.5f;
        }

        // Keeps the camera centre from dropping below the default position.
        if (allowCamPanBelowStart == false)
        {
            idealCamPos.y = Mathf.Max(idealCamPos.y, defaultPos.y);
        }

        // go to position
        camera.transform.position = Vector3.SmoothDamp(camera.transform.position, idealCamPos, ref moveVelocity, maxSmoothTime);

        // go to size
        float screenDistanceOutsideTargetBounds = Mathf.Max(boundsMaxScreen.x - boundsMinScreen.x, boundsMaxScreen.y - boundsMinScreen.y);
        // Scales size by the larger viewport span so the larger axis fits: a target spanning 1.2
        // view heights gives 1.2 times the current size.
        float idealCamSize = camera.orthographicSize * screenDistanceOutsideTargetBounds;

        float zoomSmoothTime = 1.85f * smartCamStartSmoothingFactor;
        // Zoom smoothing is 7 s when the target is inside the view and 1.85 s times the start
        // factor when it spills 0.3 or more.
        float maxZoomSmoothTime = Mathf.Lerp(7.0f, zoomSmoothTime, t);
        float maxSmartCamSize = GetMaxSmartCamSize();

        if (LevelState.Instance.HasWonLevel())
        {
            maxZoomSmoothTime *= 1.5f;
        }

        float newCamSize = Mathf.SmoothDamp(camera.orthographicSize, idealCamSize, ref zoomVelocity, maxZoomSmoothTime);

        // The floor is defaultSize, or the override when set, or 2.5 in chapter 0; narrow screens
        // take 60% of it with permanent resize and 80% otherwise.
        float min = defaultSize;

        if (defaultMinSizeOverride >= 0)
        {
            min = defaultMinSizeOverride;
        }
        else if (GameState.Instance.chapterIndex == 0)
        {
            min = 2.5f;
        }

        if (IsNarrowAspectRatio())
        {
            min *= (LevelState.Instance.allowAspectRatioResizePermanent ? 0.6f : 0.8f);
        }

        // Below the floor the size eases up toward the floor. Above the cap it follows newCamSize
        // unclamped, so it eases down rather than jumping. Otherwise it is clamped between floor
        // and cap.
        if (camera.orthographicSize < min)
        {
            newCamSize = Mathf.SmoothDamp(camera.orthographicSize, min, ref zoomVelocity, maxZoomSmoothTime);
            camera.orthographicSize = Mathf.Clamp(newCamSize, GetMinSize(), maxSmartCamSize);
        }
        else if (camera.orthographicSize > maxSmartCamSize)
        {
            camera.orthographicSize = newCamSize;
        }
        else
        {
            camera.orthographicSize = Mathf.Clamp(newCamSize, min, maxSmartCamSize);
        }
    }

    private void UpdateSize()
    {
        LevelState.Instance.UpdateBackgroundSize();
    }

    /// <summary>
    /// Moves with LeanTween and zooms with iTween over the same time. With restartSmartCam, the
    /// restart delay is set to that time, so the smart camera can resume once it elapses.
    /// </summary>
    public void ZoomCameraTowardsOverTime(Vector3 zoomTowards, float size, float time, bool restartSmartCam = false)
    {
        zoomTowards.z = DEFAULT_Z;

        StopSmartCam();
        LeanTween.move(gameObject, zoomTowards, time).setEase(LeanTweenType.easeInOutSine);
        ZoomCameraOverTime(size, time);

        if (restartSmartCam)
        {
            restartSmartCamTimer = time;
        }
    }

    public void ZoomCameraOverTime(float size, float time)
    {
        // Named so that ManualZoomCamera can stop it; on each update iTween calls TweenCameraSize
        // by name with the tweened value.
        iTween.ValueTo(gameObject, iTween.Hash("name", "camZoomTween", "time", time, "from", Camera.main.orthographicSize, "to", size, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "TweenCameraSize", "onupdatetarget", gameObject));
    }

    public static void FadeOutCamera(float fadeTime)
    {
        // Adds iTween's camera fade layer and fades it to fully opaque.
        iTween.CameraFadeAdd();
        iTween.CameraFadeTo(iTween.Hash("amount", 1.0f, "time", fadeTime, "easeType", iTween.EaseType.easeInSine));
    }

    public static void FadeInCamera(float fadeTime)
    {
        // Adds the fade layer and fades from opaque to clear.
        iTween.CameraFadeAdd();
        iTween.CameraFadeFrom(iTween.Hash("amount", 1.0f, "time", fadeTime, "easeType", iTween.EaseType.easeOutSine));
    }

    /// <summary>
    /// With false, a won level also blocks the start. Start and StartSmartCam pass true, and the
    /// LateUpdate countdown passes false.
    /// </summary>
    private bool CanStartSmartCam(bool shouldRestartIfWonLevel = true)
    {
        if (shouldRestartIfWonLevel == false && LevelState.Instance.HasWonLevel())
        {
            return false;
        }

        if (LevelState.Instance.isCutscene || (LevelState.Instance.allowSmartCam == false) || isInPreview || LevelState.Instance.IsFinishingLevel())
        {
            return false;
        }

        if (GameState.Instance.IsLevelMainMenu())
        {
            return false;
        }

        if (timesUsedManualCamThisLevel >= NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM)
        {
            return false;
        }
        
        return true;
    }

    public void StartSmartCam(bool doubleTap = false)
    {
        if (doubleTap)
        {
            // A double tap sets the use count to 7, under the limit of 10, so a smart camera
            // disabled by heavy use can start again.
            timesUsedManualCamThisLevel = NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM - 3;
        }

        if (CanStartSmartCam() == false)
        {
            return;
        }

        // A double tap starts with factor 2 instead of 5, so the camera closes in sooner.
        smartCamStartSmoothingFactor = doubleTap ? SMART_CAM_START_SMOOTHING_FACTOR_DOUBLETAP : SMART_CAM_START_SMOOTHING_FACTOR;
        smartCamActive = true;
    }

    public void StopSmartCam()
    {
        smartCamActive = false;
    }

    /// <summary>
    /// Builds a padded, velocity-projected target from the tree bounds, blends it with last frame's
    /// target, and returns the average of the stored targets.
    /// </summary>
    private Bounds GetTargetCameraBounds(Bounds currBounds)
    {
        Bounds targetBounds = new Bounds();

        // The first frame after a reset has no previous bounds to take velocity from, so the raw
        // bounds are returned.
        if (prevTotalTreeBounds.size == Vector3.zero)
        {
            return currBounds;
        }

        // Seeds the blend source with the current bounds when none exists or the bounds are tiny.
        if (prevTargetBounds.size == Vector3.zero || currBounds.size.magnitude < 0.2f)
        {
            prevTargetBounds = currBounds;
        }

        Vector3 boundsChangeMin = new Vector3(currBounds.min.x - prevTotalTreeBounds.min.x, currBounds.min.y - prevTotalTreeBounds.min.y, 0.0f);
        Vector3 boundsChangeMax = new Vector3(currBounds.max.x - prevTotalTreeBounds.max.x, currBounds.max.y - prevTotalTreeBounds.max.y, 0.0f);

        // Per-frame edge change becomes velocity times lookAheadTime: an edge moving 0.01 per
        // frame at 60 fps with 2 s look-ahead projects 1.2 units.
        boundsChangeMin = (lookAheadTime * boundsChangeMin) / Time.deltaTime;
        boundsChangeMax = (lookAheadTime * boundsChangeMax) / Time.deltaTime;

        // A positive min change or a negative max change moves that edge inward; these clamps cap
        // inward motion at maxShrinkPerSec and leave outward motion unlimited.
        boundsChangeMin = Vector3.Min(boundsChangeMin, new Vector3(maxShrinkPerSec, maxShrinkPerSec));
        boundsChangeMax = Vector3.Max(boundsChangeMax, new Vector3(-maxShrinkPerSec, -maxShrinkPerSec));

        // this came from a heuristic, but it don't feel so bad...
        const float bufferDecreaseLerpValue = 1.0f;
        float boundsBufferLeft = BOUNDS_BUFFER_LEFT * bufferDecreaseLerpValue;
        float boundsBufferRight = BOUNDS_BUFFER_RIGHT * bufferDecreaseLerpValue;
        float boundsBufferBottom = BOUNDS_BUFFER_BOTTOM * bufferDecreaseLerpValue;
        float boundsBufferTop = BOUNDS_BUFFER_TOP * bufferDecreaseLerpValue;
        // Won levels use the larger win buffers at top and bottom.
        if (LevelState.Instance.HasWonLevel())
        {
            boundsBufferBottom = BOUNDS_BUFFER_BOTTOM_WIN;
            boundsBufferTop = BOUNDS_BUFFER_TOP_WIN;
        }

        // At 60 fps with the default 1.5, blend is 0.025, so each frame moves 2.5% toward the new
        // target; the weight rises as frame time grows.
        float blend = Time.deltaTime * blendFactorBetweenOldAndNewTargetBounds;
        Vector3 min = (currBounds.min + boundsChangeMin + new Vector3(-boundsBufferLeft, -boundsBufferBottom));
        min = min * blend + prevTargetBounds.min * (1.0f - blend);
        Vector3 max = (currBounds.max + boundsChangeMax + new Vector3(boundsBufferRight, boundsBufferTop));
        max = max * blend + prevTargetBounds.max * (1.0f - blend);
        targetBounds.SetMinMax(min, max);

        prevTargetBounds = targetBounds;

        // track these bounds to return the most average result
        if (targetBoundsRingBuffer.Count < NUM_FRAMES_TO_AVG_BOUNDS)
        {
            targetBoundsRingBuffer.Add(targetBounds);
        }
        else
        {
            // Once the buffer is full, slot frameCount mod 30 is overwritten, replacing the entry
            // from about 30 frames earlier.
            targetBoundsRingBuffer[Time.frameCount % NUM_FRAMES_TO_AVG_BOUNDS] = targetBounds;
        }

        return GetAverageTargetBounds();
    }

    private Bounds GetAverageTargetBounds()
    {
        // Called only after an entry is added, so count is at least one. Only x and y are
        // averaged, and the result has zero z.
        int count = targetBoundsRingBuffer.Count;
        float avgMinX = 0.0f;
        float avgMaxX = 0.0f;
        float avgMinY = 0.0f;
        float avgMaxY = 0.0f;
        for (int i = 0; i < count; ++i)
        {
            avgMinX += targetBoundsRingBuffer[i].min.x;
            avgMaxX += targetBoundsRingBuffer[i].max.x;
            avgMinY += targetBoundsRingBuffer[i].min.y;
            avgMaxY += targetBoundsRingBuffer[i].max.y;
        }

        avgMinX /= count;
        avgMaxX /= count;
        avgMinY /= count;
        avgMaxY /= count;

        Bounds avgBounds = new Bounds();
        avgBounds.SetMinMax(new Vector3(avgMinX, avgMinY), new Vector3(avgMaxX, avgMaxY));
        return avgBounds;
    }

    /// <summary>
    /// Empties the buffer so the next average starts from new targets only.
    /// </summary>
    public void ClearAllTargetBounds()
    {
        targetBoundsRingBuffer.Clear();
    }

    public static Vector3 GetSizeRatio()
    {
        // y is the size over the default 3.5, and x also scales by aspect over 0.75: at aspect
        // 0.5625 and size 3.5 the result is (0.75, 1, 0).
        return new Vector3() { x = ((GetAspectRatio() / DEFAULT_ASPECT_RATIO) * (Camera.main.orthographicSize / GetDefaultSize())), y = (Camera.main.orthographicSize / GetDefaultSize()), z = 0.0f };
    }

    private void TweenCameraSize(float val)
    {
        // Receives each value of the zoom tween.
        Camera.main.orthographicSize = val;
    }

    public Bounds GetLevelBounds()
    {
        return LEVEL_BOUNDS;
    }

    public bool IsZoomedIn()
    {
        // Sizes below 3.0 count as zoomed in.
        return camera.orthographicSize < 3.0f;
    }

    public bool IsInPreview()
    {
        return isInPreview;
    }

    public static float GetDefaultSize()
    {
        return DEFAULT_SIZE;
    }

    private float GetMinSize()
    {
        return LevelState.Instance.isMeta ? MIN_SIZE_META : MIN_SIZE;
    }

    public float GetMaxSmartCamSize()
    {
        float maxSize = Util.IsPhone() ? MAX_SMARTCAM_SIZE_PHONE : MAX_SMARTCAM_SIZE;

        // A positive override replaces the device cap, and a won level raises the cap to MAX_SIZE
        // regardless.
        if (maxSmartCamSizeOverridePhone > 0.0f)
        {
            maxSize = maxSmartCamSizeOverridePhone;
        }

        if (LevelState.Instance.HasWonLevel())
        {
            maxSize = MAX_SIZE;
        }

        return maxSize;
    }

    public void AddToSmartCamRestartTimer(float amt)
    {
        float maxTime = GetRestartSmartCamTimer();
        // Extends the delay, but never past what a fresh manual input would set.
        restartSmartCamTimer = Mathf.Min(restartSmartCamTimer + amt, maxTime);
    }

    public static bool IsNarrowAspectRatio()
    {
        // Width over height: a 9:16 portrait screen (0.5625) is narrow, and a 3:4 one (0.75) is
        // not.
        return GetAspectRatio () <= NARROW_ASPECT_RATIO;
    }

    public static float GetAspectRatio()
    {
        return (float)Screen.width / Screen.height;
    }
}
