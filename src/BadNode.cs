/*
 * Infects tree branches that overlap this node, with a light scale pulse on its sprite. All bad
 * nodes take turns by frame so that each one does its overlap scan only every few frames, and each
 * node also takes turns over branches. Start gives each node an id and registers it in
 * GameState.badNodes; OnDestroy removes it.
 */
using UnityEngine;

public class BadNode : Moveable {

     private const int MAX_ROUND_ROBIN_SIZE = 4;
     /// <summary>
     /// Shared by all bad nodes: the number in registration order, capped at four.
     /// </summary>
     private static int roundRobinSize;

     public bool shouldPulse = true;

	public LevelTransitionScale transitionScript;

     private int id;
     
     private int roundRobinID;

     private int branchesRoundRobinIndex;

     private Vector3 redStartScale;

	private float pulseScale;

	protected override void Awake() {
		base.Awake();

		if (spriteOverride != null) {
			redStartScale = spriteOverride.transform.localScale;
		}

		   // some bad nodes have been placed at a z of -1, but that means they're not intersecting with trees (which are 0)
		   Vector3 pos = transform.position;
		   pos.z = 0f;
		   transform.position = pos;
	}

     protected override void Start() {
		base.Start();

          id = GameState.Instance.badNodes.Count;

          // Example: with three nodes, size is 3 and ids 0, 1, 2; on frame 7, 7 % 3 = 1, so only
          // node 1 scans. With six nodes, ids 4 and 5 share turns with 0 and 1.
          roundRobinID = id % MAX_ROUND_ROBIN_SIZE;

          GameState.Instance.badNodes.Add(this);

          roundRobinSize = Mathf.Min(GameState.Instance.badNodes.Count, MAX_ROUND_ROBIN_SIZE);
     }

     private void Update() {
		if (spriteRenderer != null && !spriteRenderer.isVisible) {
			return;
		}

		if (shouldPulse) {
			UpdatePulse();
		}

          // The pulse runs every visible frame, but infection runs only on this node's turn.
          if (!IsRoundRobinTurn()) return;

		if (GameState.Instance.ShouldSleep()) return;

          // infect branches aggressively
          for (int i = 0; i < GameState.Instance.trees.Count; i++) {
               Tree tree = GameState.Instance.trees[i];

			// bad nodes don't infect while decaying
			if (tree.isDecaying) continue;

			if (tree.parms.isRed) continue;

			// Skips trees whose full bounds don't contain this node's collider bounds.
			if (!tree.IsInFullBounds(collider2D.bounds)) continue;

               for (int j = 0; j < tree.GetTreeBranches().Length; j++) {
                    TreeBranch branch = tree.GetTreeBranches()[j];

				if (branch == null) break;

				if (!branch.CanInfect()) continue;

                    // split the work
                    if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex, -1)) continue;

                    if (PruneUtil.IsInside(collider2D, branch, -1f)) {
					   branch.Infect();
				    }
               }
          }

		// Changing the index each pass moves the branch turn on, so each pass covers a different
		// share of branches.
		branchesRoundRobinIndex++;
     }

     private void UpdatePulse() {
		if (transitionScript != null && transitionScript.isTransitioning) {
			pulseScale = 0f;
			return;
		}

		float smoothDampVelocity = 0f;
		// After a transition pulseScale is zero and grows back toward 1, so the pulse returns
		// gradually instead of snapping.
		pulseScale = Mathf.SmoothDamp(pulseScale, 1f, ref smoothDampVelocity, 0.25f);

          // Amplitude is 2%, so the sprite scales between 0.98 and 1.02 of its start size.
          float offset = Mathf.Sin(0.75f * Time.time * LevelState.Instance.badNodePulseRate) * 0.02f * pulseScale;

          spriteOverride.transform.localScale = (1f + offset) * redStartScale;
     }

	public bool IsRoundRobinTurn() {
		return (Time.frameCount % roundRobinSize == roundRobinID % roundRobinSize);
	}

	void OnDestroy() {
		Util.RemoveSwapLast(GameState.Instance.badNodes, this);
	}
}
