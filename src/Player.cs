/*
 * Turns EasyTouch gestures into gameplay. A single touch either plants with the shared seed on a
 * tree node or zone, or reserves a free PlayerSwipe that follows the finger and prunes. Two
 * fingers pan and zoom the camera, and taps restart the smart camera or send attract pings.
 * Handlers are subscribed in OnEnable and removed on disable or destroy; they share isPlantingTree
 * and plantingStartPos, so releasing a planting touch can apply Treenglish to the tree grown from
 * that seed. Awake keeps one instance in Instance and resets state, then Start builds the swipes
 * and Pool pre-fills tree, seed and ping pools sized from the level.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using PigeonCoopToolkit.Effects.Trails;

public class Player : LittleMissBehaviour
{
    /// <summary>
    /// Only one swipe is created, so a second finger that starts while it is reserved gets no
    /// swipe.
    /// </summary>
    private const int NUM_PLAYER_SWIPES = 1;
    public const float PLAYER_SWIPE_Z = -2f;
    private const float HOLD_WIN_SCORE_TIME = 1f;

    public PlayerSwipe playerSwipePrefab;
    public Tree treePrefab;
    public Seed seedPrefab;

    public AnimationCurve zoomCurve;

    [HideInInspector] public List<PlayerSwipe> swipes;
    [HideInInspector] public bool canSwipe = true;
    /// <summary>
    /// Read by the touch handlers: while it is 0 a second finger cancels seed drags and swipes, and
    /// while it is 1 the two-finger handlers do nothing.
    /// </summary>
    [HideInInspector] public int numActiveDragging;
    [HideInInspector] public bool plantedTree;
    [HideInInspector] public bool replantedTree;
    [HideInInspector] public float scrollPos;
    [HideInInspector] public Seed seed;
    [HideInInspector] public int fruitScore;
    [HideInInspector] public int secretScore;
    [HideInInspector] public bool isOverButtonPlanet;
    /// <summary>
    /// Set when a touch starts on a plantable spot and cleared on every touch up; it decides
    /// whether the release applies Treenglish measured from plantingStartPos.
    /// </summary>
    private bool isPlantingTree;
    private Vector3 plantingStartPos;

    /// <summary>
    /// Set when the fruit score first equals the goal before the level is won; while set, negative
    /// score changes are ignored (see UpdateFruitScore).
    /// </summary>
    private bool dontDecrementScore;

    // PRUNING PARAMS
    [HideInInspector] public bool disablePruningBranches;
    private int numCuts;

    // PING PARAMS 
    private const int MAX_PINGS_FOR_PITCH = 16;
    public AttractPing pingPrefab;
    /// <summary>
    /// Upper bound on pings kept in the pings list; the oldest is dropped when a new ping would
    /// exceed it.
    /// </summary>
    [SerializeField] private int maxActivePings = 3;
    [HideInInspector] public int numPings;
    private List<AttractPing> pings;

    /// <summary>
    /// Finger distance from the previous two-finger event, so each zoom step uses only the change
    /// since then.
    /// </summary>
    private float oldTwoFingerDistance;

    public static Player Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// These are static events, so every handler added here must be removed in Unsubscribe,
    /// otherwise a disabled or destroyed player would still be called.
    /// </summary>
    void OnEnable()
    {
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;

        EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
        EasyTouch.On_TouchDown2Fingers += On_TouchDown2Fingers;
        EasyTouch.On_TouchUp2Fingers += On_TouchUp2Fingers;

        EasyTouch.On_DoubleTap += On_DoubleTap;
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }

    void OnDisable()
    {
        Unsubscribe();
    }

    void OnDestroy()
    {
        // Removing a C# event handler that is not subscribed has no effect, so running Unsubscribe
        // from both OnDisable and OnDestroy is harmless.
        Unsubscribe();
    }

    void Unsubscribe()
    {
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;

        EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
        EasyTouch.On_TouchDown2Fingers -= On_TouchDown2Fingers;
        EasyTouch.On_TouchUp2Fingers -= On_TouchUp2Fingers;

        EasyTouch.On_DoubleTap -= On_DoubleTap;
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }

    /// <summary>
    /// Checks the picked object's DragNode isDraggable flag; the raycast later in On_TouchStart
    /// checks canDrag instead, so both gates apply.
    /// </summary>
    private bool IsGestureObjectDraggable(GameObject gestureObj)
    {
        if (gestureObj == null)
        {
            return false;
        }

        DragNode dragNode = gestureObj.GetComponent<DragNode>();
        return (dragNode != null && dragNode.isDraggable);
    }

    // Player swipe creator on touch start
    private void On_TouchStart(Gesture gesture)
    {
        // A second finger with nothing being dragged is treated as the start of a pinch: any seed
        // drag is ended and no swipe or planting begins.
        if (gesture.touchCount > 1 && numActiveDragging == 0)
        {
            if (seed != null && seed.isDragging) { seed.StopDrag(); }

            return;
        }

        if (IsGestureObjectDraggable(gesture.pickObject))
        {
            return;
        }

        // In camera mode touches neither plant nor swipe.
        if (GameGUI.Instance.cameraMode)
        {
            return;
        }

        // Outside play, touches only act during cutscenes.
        if (!GameState.Instance.IsPlayingLevel() && !LevelState.Instance.isCutscene)
        {
            return;
        }

        // During a non-trailer cutscene a touch only requests a skip; in a trailer it falls
        // through and can draw a swipe.
        if (LevelState.Instance.isCutscene && !LevelState.Instance.isTrailer)
        {
            GameGUI.Instance.TrySkip();
            return;
        }

        int fingerIndex = gesture.fingerIndex; // Internal Easy Touch Implementation
        // Touches over UI elements are left to the EventSystem.
        if (EventSystem.current.IsPointerOverGameObject(fingerIndex))
        {
            return;
        }

        // World point at depth 0 for the first touch; the menu, raycast, planting and swipe steps
        // all use it.
        Vector3 pos = gesture.GetTouchToWordlPoint(0);
        Zone zone = null;
        TreeNode treeNode = null;

        if (GameGUI.Instance.HandleExitMenu(pos))
        {
            // Don't want to spawn a line here, there's an exit screen!
            return;
        }

        // If we start over a DragNode that is draggable, DragNode will handle the gesture. We don't want to spawn a player swipeline!
        RaycastHit2D hit = Physics2D.Raycast(pos, Vector2.up, 0.1f);
        // The ray is only 0.1 units long, so it works as a probe for a collider at the touch
        // point.
        if (hit.collider != null)
        {
            DragNode dragNode = hit.collider.GetComponent<DragNode>();
            if (dragNode != null && dragNode.canDrag)
            {
                return;
            }
        }

        // Tree nodes are tested before zones, so a point over both plants on the tree node.
        if (CanPlantTree(pos, ref treeNode)) // We're planting on a Treenode
        {
            // One seed object is spawned on first use and then set up again for every later
            // planting.
            if (seed == null)
            {
                seed = seedPrefab.Spawn();
            }

            seed.Setup(pos, null, treeNode);
            isPlantingTree = true;
            plantingStartPos = pos;
        }
        else if (CanPlantTree(pos, ref zone)) // We're planting on a Zone
        {
            if (seed == null)
            {
                seed = seedPrefab.Spawn();
            }

            seed.Setup(pos, zone, null);
            isPlantingTree = true;
            plantingStartPos = pos;
        }
        else if (canSwipe)
        {
            PlayerSwipe pSwipe = null;

            // Takes the first swipe whose finger index is -1; if all are reserved the touch draws
            // nothing.
            foreach (PlayerSwipe s in swipes)
            {
                if (s.IsFree())
                {
                    pSwipe = s;
                    break;
                }
            }

            if (pSwipe != null)
            {
                // Swipes sit at the fixed depth PLAYER_SWIPE_Z; On_TouchDown applies the same z on
                // every move.
                pos.z = PLAYER_SWIPE_Z;
                pSwipe.transform.position = pos;
                pSwipe.Reserve(gesture.fingerIndex, pos);
            }
        }
    }

    private void On_TouchDown(Gesture gesture)
    {
        Vector3 pos = gesture.GetTouchToWordlPoint(0);

        // The seed follows this touch's position whatever its finger index.
        if (seed != null && seed.isDragging)
        {
            seed.OnDrag(pos);
        }

        foreach (PlayerSwipe s in swipes)
        {
            // Finger Index internal implementation of Easy Touch
            if (s.IsActive(gesture.fingerIndex))
            {
                // A second finger landing while nothing is dragged releases the swipe, so a pinch
                // stops pruning; otherwise the swipe moves to the finger.
                if (gesture.touchCount > 1 && numActiveDragging == 0)
                {
                    s.Release();
                }
                else
                {
                    pos.z = PLAYER_SWIPE_Z;
                    s.transform.position = pos;
                }
                break;
            }
        }
    }

    private void On_TouchUp(Gesture gesture)
    {
        Vector3 pos = gesture.GetTouchToWordlPoint(0);

        // Treenglish runs before the seed drag is stopped and before isPlantingTree is cleared,
        // and uses the current seed to find its tree.
        if (isPlantingTree && LevelState.Instance.allowTreenglish)
        {
            TreeEnglish(pos);
        }

        if (seed != null && seed.isDragging)
        {
            seed.StopDrag();
        }

        foreach (PlayerSwipe s in swipes)
        {
            if (s.IsActive(gesture.fingerIndex))
            {
                s.Release();
                break;
            }
        }

        // Cleared on every touch up, including touches that never planted.
        isPlantingTree = false;
    }

    private void On_TouchStart2Fingers(Gesture gesture)
    {
        // Pan and zoom are skipped while exactly one object is being dragged.
        if (numActiveDragging == 1) { return; }

        if (!LevelState.Instance.camController.CanPanZoom()) { return; }

        LevelState.Instance.camController.StartPanning(gesture.position);
        oldTwoFingerDistance = gesture.twoFingerDistance;    
    }

    private void On_TouchDown2Fingers(Gesture gesture)
    {
        if (numActiveDragging == 1) { return; }

        // If pan and zoom become disallowed mid-gesture, the pan already started is stopped.
        if (!LevelState.Instance.camController.CanPanZoom())
        {
            LevelState.Instance.camController.StopPanning();
            return;
        }

        LevelState.Instance.camController.UpdatePanning(gesture.position);

        // Change in finger distance since the last event; positive when the fingers spread apart.
        float difference = gesture.twoFingerDistance - oldTwoFingerDistance;
        oldTwoFingerDistance = gesture.twoFingerDistance;

        // Zoom is centred on the gesture's world point at depth -10.
        Vector3 zoomInCenter = gesture.GetTouchToWordlPoint(-10);
        float percentDelta = difference / Screen.width;
        // Ratio of the current orthographic size to the smart-cam maximum, fed to zoomCurve to
        // pick the zoom rate.
        float percentCamSizeFromMin = Camera.main.orthographicSize / LevelState.Instance.camController.GetMaxSmartCamSize();

        float minAmount = 5.0f;
        float maxAmount = 15.0f;
        if (Util.IsPhone())
        {
            minAmount = 3.0f;
            maxAmount = 10.0f;
        }

        // Example on a non-phone: fingers spreading 100 pixels on a 1000-pixel-wide screen give
        // percentDelta 0.1; if zoomCurve returns 0.5 the rate is Lerp(5, 15, 0.5) = 10, so
        // deltaOrtho is 1.0.
        float deltaOrtho = Mathf.Lerp(minAmount, maxAmount, zoomCurve.Evaluate(percentCamSizeFromMin)) * percentDelta;
        LevelState.Instance.camController.ManualZoomCamera(zoomInCenter, deltaOrtho);
    }

    private void On_TouchUp2Fingers(Gesture gesture)
    {
        LevelState.Instance.camController.StopPanning();
    }

    private void On_DoubleTap(Gesture gesture)
    {
        LevelState.Instance.camController.StartSmartCam(true);

        // In a trailer, a double tap outside the main menu level also leaves for level select.
        if (LevelState.Instance.isTrailer && !GameState.Instance.IsLevelMainMenu())
        {
            GameState.Instance.LoadLevelSelect();
        }
    }

    private void On_SimpleTap(Gesture gesture)
    {
        // Taps only act in meta levels; the tap also releases any swipe the same finger reserved
        // at touch start, so a tap leaves no trail running.
        if (LevelState.Instance.isMeta)
        {
            Vector3 pos = gesture.GetTouchToWordlPoint(0);
            Ping(pos);

            foreach (PlayerSwipe s in swipes)
            {
                // Finger Index internal implementation of Easy Touch
                if (s.IsActive(gesture.fingerIndex))
                {
                    s.Release();
                    break;
                }
            }    
        }
    }

    void Awake()
    {
        // A second Player destroys its whole GameObject and skips Setup, leaving the first one as
        // Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        Setup();
    }

    /// <summary>
    /// Returns all per-level state to its starting values; swipes is emptied here and refilled in
    /// Start.
    /// </summary>
    void Setup()
    {
        numActiveDragging = 0;
        plantedTree = replantedTree = false;
        scrollPos = 0;
        seed = null;
        fruitScore = secretScore = 0;
        isOverButtonPlanet = false;
        isPlantingTree = false;
        canSwipe = true;
        dontDecrementScore = false;
        swipes.Clear();
        numCuts = 0;
    }

    void Start()
    {
        for (int j = 0; j < NUM_PLAYER_SWIPES; j++)
        {
            // Each swipe is parented to the player and given a back-reference, which it uses for
            // sounds, cut counting and the prune gate.
            PlayerSwipe swipe = Instantiate(playerSwipePrefab) as PlayerSwipe;
            swipe.transform.parent = transform;
            swipe.player = this;
            swipes.Add(swipe);
        }

        Pool();

        // Capacity matches maxActivePings, the most entries Ping keeps in this list.
        pings = new List<AttractPing>(maxActivePings);
    }

    void Pool()
    {
        // One tree per zone plus one per Tree already in the scene; meta levels size by tree nodes
        // instead.
        int numNoIce = LevelState.Instance.zones.Count;

        Tree[] trees = FindObjectsOfType<Tree>();
        int numPlacedTrees = trees.Length;

        //Spawn Trees at each Zone
        int numTrees = numNoIce + numPlacedTrees;
        if (LevelState.Instance.isMeta)
        {
            TreeNode[] treeNodes = FindObjectsOfType<TreeNode>();
            numTrees = treeNodes.Length;
        }

        // Example: 3 zones and 2 placed trees give numTrees 5, a tree pool of 6 and a seed pool of
        // 8, and the first two spawned trees get Pool(true).
        int initSize = numTrees + 1;
        treePrefab.CreatePool(initSize);

        Tree newTree;
        for (int i = 0; i < numTrees; i++)
        {
            // Each tree is spawned and recycled at once, so the pool holds instances that have
            // already run Pool.
            newTree = treePrefab.Spawn();
            // If TreeParms are overridden, give newly spawned tree those parms to play with (this handles moving between kingdoms)
            if (LevelState.Instance.treeParmsOverride != null)
            {
                newTree.parms = LevelState.Instance.treeParmsOverride;
            }
            newTree.Pool(i < numPlacedTrees);
            newTree.Recycle();
        }

        initSize = numTrees + 3;
        seedPrefab.CreatePool(initSize);

        if (LevelState.Instance.isMeta)
        {
            // Only meta levels get a ping pool, 13 with the default maxActivePings of 3; Ping
            // returns early in other levels.
            pingPrefab.CreatePool(maxActivePings + 10);
        }
    }

    public bool CanPrune()
    {
        return !disablePruningBranches;
    }

    public bool IsOverGUI()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }

    //Check Life
    public bool AvailableSeeds()
    {
        // True as soon as any zone, then any tree node, reports available seeds; false when both
        // lists are empty.
        foreach (Zone zone in LevelState.Instance.zones)
        {
            if (zone.AvailableSeeds())
            {
                return true;
            }
        }

        foreach (TreeNode treeNode in GameState.Instance.treeNodes)
        {
            if (treeNode.AvailableSeeds())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the first tree node that accepts pos; _treeNode is written only when one is found, and
    /// stays set even if the seed check then fails, while zero seeds passes.
    /// </summary>
    private bool CanPlantTree(Vector2 pos, ref TreeNode _treeNode)
    {
        // See if we can plant
        if (!LevelState.Instance.canPlant)
        {
            return false;
        }

        // See if we're on a treenode
        TreeNode node = null;

        foreach (TreeNode n in GameState.Instance.treeNodes)
        {
            if (n.CanPlant(pos))
            {
                node = n;
                break;
            }
        }

        if (node == null) { return false; }

        // See if this tree can grow
        _treeNode = node;

        if (_treeNode.seeds < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// _zone is written only on a hit, so callers go by the return value rather than the reference.
    /// </summary>
    private bool CanPlantTree(Vector2 pos, ref Zone _zone)
    {
        // See if we can plant
        if (!LevelState.Instance.canPlant)
        {
            return false;
        }

        // See if we're on a full zone
        bool hitZone = false;

        foreach (Zone zone in LevelState.Instance.zones)
        {
            if (zone.CanPlant(pos))
            {
                _zone = zone;
                hitZone = true;
                break;
            }
        }

        if (!hitZone) { return false; }

        return true;
    }

    public void UpdateFruitScore(int amount)
    {
        // After a win, once more than HOLD_WIN_SCORE_TIME has passed since the win time, the hold
        // is lifted and decrements apply again; before that, negative amounts are dropped while
        // the hold is set.
        if (LevelState.Instance.HasWonLevel() && (Time.time > LevelState.Instance.GetWinTime() + HOLD_WIN_SCORE_TIME))
        {
            dontDecrementScore = false;
        }
        else if (amount < 0 && dontDecrementScore)
        {
            return;
        }

        // The score never goes below zero.
        fruitScore = Mathf.Max(fruitScore + amount, 0);

        // Example with goal 10: score 9 plus 1 reaches 10 and sets the hold, so a following -2 is
        // ignored; more than one second after the win, -2 takes it to 8. Only exact equality sets
        // the hold, so 9 plus 2 reaching 11 does not.
        if (!LevelState.Instance.HasWonLevel() && fruitScore == LevelState.Instance.goalFruitScore)
        {
            // Don't allow lowering of the score after we've won

            dontDecrementScore = true;
        }
    }
    public void ResetFruitScore()
    {
        fruitScore = 0;
    }

    public void UpdateSecretScore(int amount)
    {
        // Clamped at zero like the fruit score, but with no hold.
        secretScore = Mathf.Max(secretScore + amount, 0);
    }

    public void MagicRestart()
    {
        // Restarts the ping pitch sequence at its first step.
        numPings = 0;
    }

    /// <summary>
    /// Uses the player's one audio source and replaces whatever clip it was playing; does nothing
    /// when there is no source.
    /// </summary>
    public void PlaySound(AudioClip clip, float vol = 1.0f, float pitch = 1.0f)
    {
        if (audio == null)
        {
            return;
        }

        audio.clip = clip;
        audio.volume = vol;
        audio.pitch = pitch;
        audio.Play();
    }

    public void PlayOneShot(AudioClip clip, float vol = 1.0f)
    {
        // Divides by the source volume to offset the value PlaySound last set, since PlayOneShot
        // scales by it; a source at 0.5 with vol 0.4 passes a scale of 0.8.
        audio.PlayOneShot(clip, vol / audio.volume);
    }

    private void TreeEnglish(Vector3 finalPos)
    {
        Vector2 swipeVector = finalPos - plantingStartPos;
        // Mathf.Lerp clamps, so the length is 8 times min(drag / 2.5, 1) times the level factor; a
        // 1.25-unit drag with factor 1 gives length 4.
        swipeVector = Mathf.Lerp(0, 8.0f, swipeVector.magnitude / 2.5f) * swipeVector.normalized * LevelState.Instance.GetTreenglishFactor();

        // Longer swipes last longer: length 4 gives 1.6 to 3.0 seconds, and any length below 1 is
        // timed as 1.
        float swipeTime = Mathf.Max(swipeVector.magnitude, 1.0f) * Random.Range(0.4f, 0.75f);

        // Adjust the treenglish swipe direction
        Vector2 treenglishSwipe = swipeVector;

        // In wind levels, make it harder to bring down into the dirt
        if (LevelState.Instance.IsWind())
        {
            if ((treenglishSwipe.x > 0 && LevelState.Instance.wind.x < 0) || (treenglishSwipe.x < 0 && LevelState.Instance.wind.x > 0))
            {
                // Example: wind.x of 20 with a leftward swipe scales it by Lerp(0, 1, 0.5) = 0.5.
                treenglishSwipe *= Mathf.Lerp(0, 1, 1 - LevelState.Instance.wind.x / 40);
            }
        }

        // Only the first live tree grown from the current seed that has broken through the surface
        // and is not red gets the swipe.
        foreach (Tree tree in GameState.Instance.trees)
        {
            if (tree == null) continue;
            
            if (tree.seed == seed && tree.brokeThroughSurface && !tree.parms.isRed)
            {
                // See if the vector is relatively down the same axis as the trunk and remove the other direction so it doesn't wiggle

                if (Util.Approximately(tree.transform.eulerAngles.z, 0, 1) || Util.Approximately(tree.transform.eulerAngles.z, 180, 1))
                { treenglishSwipe.y = 0; }
                else if (Util.Approximately(tree.transform.eulerAngles.z, 90, 1) || Util.Approximately(tree.transform.eulerAngles.z, 270, 1))
                { treenglishSwipe.x = 0; }

                // The power and time are stored on the tree as well as passed to its trunk branch.
                tree.treenglishSwipePower = treenglishSwipe;
                tree.treenglishSwipeTime = swipeTime;
                tree.trunkBranch.Swipe(treenglishSwipe, swipeTime);
                break;
            }
        }
    }

    /// <summary>
    /// Counts swipes that cut something; PlayerSwipe.Release increments it once per swipe, however
    /// many branches it cut.
    /// </summary>
    public void IncrementCuts() { numCuts++; }
    public void ClearCuts() { numCuts = 0; }
    public int GetNumCuts() { return numCuts; }

    private void Ping(Vector3 pos)
    {
        if (!LevelState.Instance.isMeta) { return; }

        // Don't ping if we're placing a tree, it drives players CRAZY
        if (GameState.Instance.trees.Count > 0 && GameState.Instance.trees[0].placementMode) { return; }

        // Don't ping if look-and-feel menu is active
        if (IsOverGUI()) { return; }

        // At most maxActivePings are tracked: the oldest is retired if still active and always
        // removed from the list before the new one is added.
        if (pings.Count >= maxActivePings)
        {
            if (pings[0].gameObject.activeInHierarchy)
            {
                pings[0].Retire();
            }

            pings.RemoveAt(0);
        }
        
        AttractPing ping = pingPrefab.Spawn(pos, Quaternion.identity);
        ping.Ping();
        pings.Add(ping);

        float beginPitch = 0.6f;
        int[] pingGaps = { 4, 6, 8, 11, 13 };
        int octaveGap = 12;
        int pitchVariations = 6;
        // numPings picks the step, so every fifth ping repeats the same pitch.
        int whichPingGap = numPings % pingGaps.Length;
        if (!LevelState.Instance.isMeta)
        {
            whichPingGap = Random.Range(0, pingGaps.Length - 1);
            ping.audio.pitch = 0.75f * Mathf.Pow(2.0f, (float)Random.Range(0, 4) / (pitchVariations - 1));
        }
        else
        {
            // Gaps are semitones above beginPitch: gap 4 gives 0.6 times 2^(4/12), about 0.756,
            // and gap 13 about 1.27.
            ping.audio.pitch = beginPitch * Mathf.Pow(Mathf.Pow(2.0f, 1.0f / octaveGap), pingGaps[whichPingGap]);
        }

        numPings = numPings + 1;
    }
}
