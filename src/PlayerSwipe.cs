/*
 * Draws the finger trail for one touch and prunes the branches it crosses. Player reserves a free
 * swipe with a finger index, moves it as the finger moves and releases it on touch up; the trail's
 * Emit flag doubles as the active state. Each Update tests the segment from the previous frame's
 * position to the current one against every non-decaying tree and the white tree, queues the hits,
 * and ProcessPrunes carries out at most ten per frame. Release reports to Player whether the swipe
 * cut anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class PlayerSwipe : LittleMissBehaviour
{
    public SmoothTrail trail;
    public AudioClip[] pruneClips;
    public AudioClip swipeBlowClip;

    public ParticleSystem swipeEffectPrefab;
    public AnimationCurve phoneTrailCurve;
    public AnimationCurve phoneTrailOverTimeCurve;
    public AnimationCurve trailerTrailCurve;
    public AnimationCurve trailerTrailOverTimeCurve;

    public ParticleSystem swipeRockEffectPrefab;
    public AudioClip swipeRockClip;

    const float PRUNE_SOUND_DEBOUNCE = 0.2f;
    const float STATIONARY_TOLERANCE = 50f;

    [HideInInspector] public Player player;
    /// <summary>
    /// -1 marks the swipe as free; otherwise it holds the finger index that owns it.
    /// </summary>
    [HideInInspector] public int fingerIndex = -1;
    private float lastPruneSoundTime = 0.0f;
    [HideInInspector] public bool isOverGUI;
    [HideInInspector] public bool isDragging;
    /// <summary>
    /// Position at the end of the previous Update; null right after Reserve or Release, which
    /// blocks pruning for that first frame.
    /// </summary>
    Vector2? prevPos;
    Vector3 startPos;

    bool canPrune;
    /// <summary>
    /// Set once any branch is queued during this reservation; Release turns it into one cut on the
    /// player.
    /// </summary>
    bool prunedOnSwipe;

    private static int totalPrunes = 0;

    // Frame spread pruning
    private Queue<PendingPrune> pendingPrunes = new Queue<PendingPrune>(40);

    private struct PendingPrune
    {
        public TreeBranch branch;
        public Vector3 prunePosition;
        public Vector2 pruneVector;
    }

    void Start()
    {
        isOverGUI = false;
        prevPos = null;

        Setup();
    }

    public void Setup()
    {
        // The trailer setting below can overwrite this lifetime; the phone curves take priority
        // over the trailer ones.
        if (LevelState.Instance.isCutscene)
        {
            trail.TrailData.Lifetime = 1.25f;
        }

        if (Util.IsPhone())
        {
            trail.TrailData.SizeOverLife = phoneTrailCurve;
            trail.TrailData.SizeOverTime = phoneTrailOverTimeCurve;
        }
        else if (LevelState.Instance.isTrailer)
        {
            trail.TrailData.Lifetime = 1.5f;
            trail.TrailData.SizeOverLife = trailerTrailCurve;
            trail.TrailData.SizeOverTime = trailerTrailOverTimeCurve;
        }
    }

    public bool IsFree()
    {
        return fingerIndex == -1;
    }

    public bool IsActive(int _fingerIndex)
    {
        return (_fingerIndex == fingerIndex);
    }

    public void Reserve(int _fingerIndex, Vector3 _startPos)
    {
        if (LevelState.Instance.isTrailer)
        {
            // In trailers the old stroke is cleared so each new swipe starts without it.
            trail.ClearSystem(true);
        }

        fingerIndex = _fingerIndex;

        // Cleared so the first pruning segment does not join the previous swipe's last position to
        // this start.
        prevPos = null;
        startPos = _startPos;
        canPrune = true;
        prunedOnSwipe = false;

        Toggle(true);

        LevelState.Instance.camController.AddToSmartCamRestartTimer(0.5f);
    }

    public void Release()
    {

        if (prunedOnSwipe)
        {
            player.IncrementCuts();
        }

        fingerIndex = -1;

        prevPos = null;
        canPrune = true;
        prunedOnSwipe = false;

        Toggle(false);
    }

    void Update()
    {
        // Runs before the early returns, so queued prunes still drain after release or while
        // dragging.
        ProcessPrunes();

        if (!IsToggledOn()) { return; }

        if (isDragging) { return; }

        if (!player.CanPrune()) { return; }

        if (CanPrune())
        {
            HandlePruning();
        }

        // Stored only when all the checks above pass.
        prevPos = transform.position;
    }

    private bool IsStationary()
    {
        Vector3 currScreenPos = Camera.main.WorldToScreenPoint(transform.position);
        Vector3 swipeStartScreenPos = Camera.main.WorldToScreenPoint(startPos);
        return (currScreenPos - swipeStartScreenPos).sqrMagnitude < STATIONARY_TOLERANCE * STATIONARY_TOLERANCE;
    }

    private bool CanPrune()
    {
        if (isDragging) { return false; }
        if (prevPos == null) { return false; }
        if (!canPrune) { return false; }
        if (GameState.Instance.ShouldSleep()) { return false; }

        return true;
    }

    void HandlePruning()
    {
        Vector2 currPos = transform.position;
        if (GameState.debugCollision && GameState.DEBUG_MODE)
        {
            Util.DrawLine(new Vector3(prevPos.Value.x, prevPos.Value.y, -5.0f), new Vector3(currPos.x, currPos.y, -5.0f), Color.red, 1.0f);
        }

        Vector2 prunePosition = new Vector2();

        Vector2 pruneVector = new Vector2();
        Tree tree;

        // Collect all "kill" events first
        for (int i = 0; i < GameState.Instance.trees.Count; i++)
        {
            tree = GameState.Instance.trees[i];
            if (tree.isDecaying) { continue; }

            // A null entry ends the scan, so the branch array counts as filled up to its first
            // null.
            for (int j = 0; j < tree.GetTreeBranches().Length; j++)
            {
                TreeBranch branch = tree.GetTreeBranches()[j];
                if (branch == null) { break; }
                if (branch.prunedOff) { continue; }

                bool intersects = branch.IntersectsLine(prevPos.Value, currPos, ref prunePosition);
                // The cut vector is this frame's movement; a branch queued again in a later frame
                // is skipped by ProcessPrunes once it is pruned off.
                if (intersects && branch.CanPrune())
                {
                    pruneVector = currPos - prevPos.GetValueOrDefault();
                    pendingPrunes.Enqueue(new PendingPrune { branch = branch, prunePosition = prunePosition, pruneVector = pruneVector });
                    prunedOnSwipe = true;
                }
            }
        }

        // Collect the white branch
        if (GameState.Instance.whiteTree != null)
        {
            // The white tree is scanned with the same rules, without the decay check.
            Tree whiteTree = GameState.Instance.whiteTree;
            for (int j = 0; j < whiteTree.GetTreeBranches().Length; j++)
            {
                TreeBranch branch = whiteTree.GetTreeBranches()[j];
                if (branch == null) { break; }
                if (branch.prunedOff) { continue; }

                bool intersects = branch.IntersectsLine(prevPos.Value, currPos, ref prunePosition);
                if (intersects && branch.CanPrune())
                {
                    pruneVector = currPos - prevPos.GetValueOrDefault();
                    pendingPrunes.Enqueue(new PendingPrune { branch = branch, prunePosition = prunePosition, pruneVector = pruneVector });
                    prunedOnSwipe = true;
                }
            }
        }
    }

    void ProcessPrunes()
    {
        // Execute pending prunes (frame-spread to avoid hitch on death cascades)
        int maxPrunesPerFrame = 10;
        int pruneCount = 0;
        // pruneCount counts only prunes carried out, so skipped entries use no budget; 25 live
        // entries take three frames: 10, 10 and 5.
        while (pruneCount < maxPrunesPerFrame && pendingPrunes.Count > 0)
        {
            PendingPrune pending = pendingPrunes.Dequeue();
            // Skips branches destroyed or already pruned off since they were queued.
            if (pending.branch != null && !pending.branch.prunedOff)
            {
                pending.branch.Prune(this, pending.prunePosition, pending.pruneVector);
                totalPrunes++;
                pruneCount++;
            }
        }
    }

    public void PlayPruneSound()
    {
        // Debounce prune sounds to only play once per DEBOUNCE seconds
        if (Time.time - lastPruneSoundTime < PRUNE_SOUND_DEBOUNCE) { return; }
        // Only a sound that plays resets the timer, so steady calls still sound once every 0.2
        // seconds.
        lastPruneSoundTime = Time.time;

        // Random.Range with ints excludes the upper bound, so the index stays within pruneClips.
        player.PlaySound(pruneClips[Random.Range(0, pruneClips.Length)], Random.Range(0.6f, 0.9f));
    }

    void Toggle(bool value)
    {
        trail.Emit = value;
    }

    public bool IsToggledOn()
    {
        return trail.Emit;
    }

    public void StartDrag()
    {
        isDragging = true;
        // Turning emission off also makes IsToggledOn false, so Update skips pruning until
        // StopDrag.
        Toggle(false);
    }

    public void StopDrag()
    {
        isDragging = false;
        Toggle(true);
    }

    public Vector2 GetLastPos()
    {
        // Vector2.zero when no previous position is held.
        return prevPos == null ? Vector2.zero : (Vector2)prevPos;
    }
}
