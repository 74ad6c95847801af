/*
 * Runs one pooled tree or root system from reset, through placement and growth, to decay and
 * recycling. OnEnable resets state, then Setup picks the tree parameters, seeds the random
 * generator, and either grows at once for auto-growing trees or waits for Placement. In Placement
 * the seed's finger position steers the trunk until Planted is called, and then Grow_Internal
 * starts sound, roots and the growth watcher. Branches keyed by id in branches are copied into
 * branchesArray each Update and used by LateUpdate to rebuild bounds. Decay hands out per-branch
 * decay, and RecycleMe marks the tree so that Update finishes recycling once the trunk reports
 * recycled.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tree : LittleMissBehaviour {

	/// <summary>
	/// Shared by every tree instance; Cleanup destroys each non-null mesh in it.
	/// </summary>
	public static List<Mesh> meshesToCleanup = new List<Mesh>(1500);
	
	[HideInInspector]
	public int id;

	[HideInInspector]
	public int maxDepth;

	public TreeParms parms;

	[HideInInspector]
	public Player player;

	// store all branches for reference later
	[HideInInspector]
	public Dictionary<int, TreeBranch> branches;

	/// <summary>
	/// Per-frame snapshot of branches.Values, rebuilt in Update and handed out by GetTreeBranches;
	/// slots past the branch count are null, and the dictionary must not grow past this array's
	/// length or the CopyTo in Update fails.
	/// </summary>
	[HideInInspector]
	TreeBranch[] branchesArray;

	[HideInInspector]
	public bool currentlyGrowing;

	[HideInInspector]
	public bool finishedGrowing;

	[HideInInspector]
	public bool placementMode;

	[HideInInspector]
	public bool locked;
	/// <summary>
	/// Set by Planted, or directly in Grow_Internal for roots and auto-growing trees; it ends the
	/// placement and gestural loops and gates CanBranch.
	/// </summary>
	bool planted;

	[HideInInspector]
	public bool brokeThroughSurface;

	[HideInInspector]
	public Seed seed;

	public bool forceAutogrow;

	bool hasPruned;
	/// <summary>
	/// Scale captured once in Awake and restored on every reset in OnEnable.
	/// </summary>
	Vector3 startScale;

	[HideInInspector]
	public float startTime;

	[HideInInspector]
	public int initialRandomSeed;

	[HideInInspector]
	public Tree roots;

	public ParticleSystem whiteTreeEffect;

	/// <summary>
	/// The inspector-assigned parms, kept so OnEnable can undo any override a previous Setup
	/// applied.
	/// </summary>
	TreeParms defaultTreeParms;

	// the important branch, should be private if we're doing it right
	[HideInInspector]
	public TreeBranch trunkBranch;

	// amt of fruit in reserve that hasn't spawned on the tree yet, from pruning green buds
	int prunedFruitReserve;

	// counter of current tree's energy that comes from the sun bud's energy collection
	float energy;

	// amount of fruit cashed in by this tree
	int fruitCashedIn;

	[HideInInspector]
	public int currentFruitTotal;

	[HideInInspector]
	public int currentRegularFruitTotal;

	Bounds camBounds;
	/// <summary>
	/// camBounds leaves out dead and low branches, while fullBounds takes every branch position;
	/// both are rebuilt in UpdateBounds.
	/// </summary>
	Bounds fullBounds;

	[HideInInspector]
	public bool paused;

	// set to true when placement mode starts and cleared when growth starts, can't start growing multiple times
	bool startedGrowing;
	
	// the zone the tree is planted in, that the tree planter should set this
	Zone myZone;

	TreeNode myTreeNode;

	[HideInInspector]
	public bool canPlant = true;

	[HideInInspector]
	public int nextOpenBranchID = 1000;

	[HideInInspector]
	public int maxBranches;

	[HideInInspector]
	public Vector2 treenglishSwipePower;

	public Signal onPruned;

	[HideInInspector]
	public float treenglishSwipeTime;

	[HideInInspector]
	public int currMaxDepth;

	[HideInInspector]
	public bool isDecaying;

	bool markedForRecycle;

	[HideInInspector]
	public float growthRateFactorOverride = -1f;

	bool forceAutogrowDefault;

	[HideInInspector]
	public bool dontResetOnEnable;

	float currHeliotropism;

	[HideInInspector]
	public int pollenCount;
	public const int MAX_POLLEN = 25;

	/// <summary>
	/// Latched by UpdateTreeLost and only cleared in OnEnable.
	/// </summary>
	bool treeIsLost;

	int numOtherTreesWokenUp;

	float growthRateOverrideLerpInTimer;

	[HideInInspector]
	public int maxSecondaryBranches;

	public int randomSeedOverride = -1;

	[HideInInspector]
	public BranchParms branchParmsOverride;

	/// <summary>
	/// True for one second after Ping, during which further pings are ignored.
	/// </summary>
	bool pinged;

	public const float TREENGLISH_TIME = 2.5f;

	void Awake() {
		// Computed from the inspector parms so it has a value before Setup recomputes it from the
		// chosen parms.
		maxDepth = parms.branchParms.branchDepths.Length - 1;

		startScale = transform.localScale;

		player = GameState.Instance.player;

		defaultTreeParms = parms;

		forceAutogrowDefault = forceAutogrow;
	}

	void OnEnable() {
		// The skip is consumed here, so the enable after this one resets normally.
		if (dontResetOnEnable) {
			dontResetOnEnable = false;
			return;
		}

		forceAutogrow = forceAutogrowDefault;

		// reset everything
		branches = new Dictionary<int, TreeBranch>(700);
		// Sized 1000 while the dictionary starts at 700, leaving room for branches beyond that.
		branchesArray = new TreeBranch[1000];
		seed = null;
		parms = defaultTreeParms;
		canPlant = true;
		
		currentlyGrowing = false;
		finishedGrowing = false;
		placementMode = false;
		locked = false;
		brokeThroughSurface = false;
		startTime = 0;
		roots = null;
		planted = false;
		hasPruned = false;
		paused = false;
		startedGrowing = false;
		myTreeNode = null;
		transform.localScale = startScale;

		trunkBranch = null;
		prunedFruitReserve = 0;
		fruitCashedIn = 0;

		maxBranches = 100;
		maxSecondaryBranches = 100;

		camBounds = new Bounds();
		fullBounds = new Bounds();

		// Auto-growing trees set themselves up after the frame ends; any other tree needs Setup
		// called on it explicitly.
		if (parms.autoGrow || forceAutogrow) {
			StartCoroutine(DelayedSetup());
		}

		currMaxDepth = 0;

		isDecaying = false;
		markedForRecycle = false;

		nextOpenBranchID = 1000;

		currentFruitTotal = currentRegularFruitTotal = 0;
		
		treeIsLost = false;
		
		numOtherTreesWokenUp = 0;
	}

	IEnumerator DelayedSetup() {
		// Runs Setup at the end of the enabling frame rather than inside OnEnable.
		yield return new WaitForEndOfFrame();
		Setup();
	}

	public void Setup(Seed _seed = null, TreeParms parmsOverride = null, bool _forceAutoGrow = false) {
		// set a few things

		seed = _seed;

		// The id is the number of trees registered before this one, so with two trees already in
		// the list the new tree gets id 2; white and roots trees are never added, so they can
		// share an id with the next tree.
		id = GameState.Instance.trees.Count();

		// When forceAutogrow is already set, the current parms are kept and the override chain is
		// skipped.
		if (forceAutogrow) {
			
		} else if (parmsOverride != null) {
			parms = parmsOverride;
		} else if (LevelState.Instance.treeParmsOverride != null) {
			parms = LevelState.Instance.treeParmsOverride;
		} else {
			parms = GameState.Instance.perChapterTreeParms[GameState.Instance.chapterIndex];
		}

		if (_forceAutoGrow) {
			forceAutogrow = _forceAutoGrow;
		}

		if (seed != null) {
			myTreeNode = seed.GetTreeNode();
			if (myTreeNode != null) {
				this.growthRateFactorOverride = myTreeNode.growthRateFactorOverride;
				// Update counts this down from 5, so the node's rate is fully reached five seconds
				// after setup.
				growthRateOverrideLerpInTimer = 5;
				if (myTreeNode.treeParms != null) {
					parms = myTreeNode.treeParms;
				}
			}
			myZone = seed.GetZone();
		}

		// A zone override is applied last, so it beats the tree node, level and chapter choices
		// above.
		if (myZone != null && myZone.treeParmsOverride != null) {
			parms = myZone.treeParmsOverride;
		}
		
		if (LevelState.Instance.isMeta) {
		}

		// set the random seed before growing the tree (its the same random seed that is used per level)
		SetInitialRandomSeed();

		maxDepth = GetBranchParms().branchDepths.Length - 1; // off by one
		maxBranches = GetMaxBranches();

		// set initial energy
		energy = 0;

		currHeliotropism = GetBranchParms().heliotropism;

		pollenCount = 0;

		// The white tree is stored on its own, roots are never registered, and every other tree
		// joins the tree list and becomes the active tree.
		if (parms.isWhite) {
			GameState.Instance.whiteTree = this;
		} else if (!parms.isRoots) {
			GameState.Instance.trees.Add(this);
			GameState.Instance.activeTree = this;
		}

		if (parms.autoGrow || forceAutogrow) {
			// Only seeded trees are moved onto their node or zone surface; seedless ones grow
			// where they were spawned.
			if (seed != null) {
				SetTreeAngleAndPosition();
			}

			Grow();
		}
	}

	/// <summary>
	/// Pre-fills object pools for branches, fruit and effects so they can be spawned without new
	/// allocations.
	/// </summary>
	public void Pool(bool whiteTree) {
		// pool branches
		
		if (whiteTree) {
			parms.branchPrefab.CreatePool(50);
			return;
		}

		int amt = GetMaxBranches();

		// add spare in case we want to increase max branches temporarily
		if (GameState.Instance.chapterIndex == 0) {
			parms.branchPrefab.CreatePool(650);
		} else if (GameState.Instance.chapterIndex == 1) {
			parms.branchPrefab.CreatePool(900);
		} else if (GameState.Instance.chapterIndex == 2) {
			parms.branchPrefab.CreatePool(800);
		} else if (GameState.Instance.chapterIndex == 3 || GameState.Instance.chapterIndex == 4) {
			parms.branchPrefab.CreatePool(1200, true);
		}

		if (parms.rootsParms != null) {
			int ddepth = parms.rootsParms.branchParms.branchDepths.Length - 1;

			amt = 0;

			// Roots pool holds a full binary tree over the roots' depths plus 10: four depth
			// entries give ddepth 3, so 1+2+4+8 = 15, and the pool is 25.
			for (int i = 0; i <= ddepth; i++) {
				amt += (int) Mathf.Pow(2, i);
			}

			amt += 10;

			parms.rootsParms.branchPrefab.CreatePool(amt);
		}

		// pool fruit
		if (IsFruitTree()) {
			// 32 fruit plus 50 spare, for a pool of 82.
			int amt2 = 32; // fruit faller

			amt2 += 50; // add spare in case we increase max fruit through upgrades
			
			parms.fruitParms.fruitPrefab.CreatePool(amt2);
		}

		// pool particle effects
		if (parms.pruneEffectPrefab != null) {
			parms.pruneEffectPrefab.CreatePool(30);
		}
		if (parms.infectionEffectPrefab != null) {
			parms.infectionEffectPrefab.CreatePool(33);
		}
		if (parms.fruitRedistEffectPrefab != null) {
			parms.fruitRedistEffectPrefab.CreatePool(40);
		}

		if (parms.pollenEffectPrefab != null) {
			parms.pollenEffectPrefab.CreatePool(MAX_POLLEN);
		}
	}

	/// <summary>
	/// Checks run in order and the first match wins. Last level gives 500, meta 100, red trees 600
	/// and roots 500. Other trees get a cap that falls as the level's zone count rises: 200 with
	/// more than three zones, 275 with three, and 375 otherwise. Since BASE is 500, each Mathf.Min
	/// simply returns its second value.
	/// </summary>
	int GetMaxBranches() {
		const int BASE = 500;

		if (GameState.Instance.IsLastLevel()) {
			return 500;
		}

		if (LevelState.Instance.isMeta) {
			return 100;
		}

		if (parms.isRed) {
			return BASE + 100;
		}

		if (parms.isRoots) {
			return BASE;
		}

		if (LevelState.Instance.zones.Count > 3) {
			return Mathf.Min(BASE, 200);
		}

		if (LevelState.Instance.zones.Count > 2) {
			return Mathf.Min(BASE, 275);
		}

		return Mathf.Min(BASE, 375);
	}

	/// <summary>
	/// Chooses the seed source by priority: the tree's own override, then the frame count in meta
	/// levels, then the zone override, then the level override offset by zone id so zones sharing a
	/// level seed still differ. If none of these applies, it uses the parms seed, where -1 means
	/// the loaded level index. A value of -2 in either the parms or the level leaves the generator
	/// untouched.
	/// </summary>
	void SetInitialRandomSeed() {
		if (randomSeedOverride >= 0) {
			Util.SetRandomSeed(randomSeedOverride);
		} else if (LevelState.Instance.isMeta) {
			Util.SetRandomSeed(Time.frameCount);
		} else if (myZone != null && myZone.randomSeedOverride != -1) {
			Util.SetRandomSeed(myZone.randomSeedOverride);
		} else if (LevelState.Instance.randomSeedOverride >= 0) {
			Util.SetRandomSeed(LevelState.Instance.randomSeedOverride);

			if (myZone != null) {
				UnityEngine.Random.seed += myZone.id;
			}
		} else if (parms.randomSeed != -2 && LevelState.Instance.randomSeedOverride != -2) {
			if (parms.randomSeed == -1) {
				Util.SetRandomSeed(Util.LoadedLevel());
			} else {
				Util.SetRandomSeed(parms.randomSeed);
			}
		}

		// Recorded whichever branch above ran, including when none did.
		initialRandomSeed = UnityEngine.Random.seed;

		// this is useful for debugging sometimes
		if (GameState.DEBUG_MODE && !parms.isRoots && LevelState.Instance.randomSeedOverride == -1 && parms.randomSeed == -1) {
			GameGUI.Instance.ShowMessage(String.Format("<color=gray>need to set random seed! (currently {0})</color>", initialRandomSeed), 0);
		}
	}

	/// <summary>
	/// Reseeds deterministically per branch, so a branch regrows the same way each time: initial
	/// seed 7 and branch id 1003 give 1010, and extra 2 makes it 1012. An extra of -1 means none,
	/// so -1 itself can never be added.
	/// </summary>
	public void SetRandomSeed(TreeBranch branch, int extra = -1) {
		if (parms.randomSeed == -2) {
			return;
		}
		Util.SetRandomSeed(initialRandomSeed + branch.id);
		if (extra != -1) {
			UnityEngine.Random.seed += extra;
		}
	}

	void Update() {
		// Clearing first keeps slots from the previous frame from surviving when the branch count
		// shrinks.
		Array.Clear(branchesArray, 0, branchesArray.Length);
		branches.Values.CopyTo(branchesArray, 0);

		if (markedForRecycle) {
			// Recycling waits until the trunk branch has finished its own recycle, or has none.
			if (trunkBranch == null || trunkBranch.recycled) {
				RecycleMe_Internal();
			}
		}

		// in some metas, the tree node says the tree should be growing at a certain rate, during a certain time, set that here too
		if (LevelState.Instance.isMeta && myTreeNode != null) {
			growthRateOverrideLerpInTimer = Mathf.Max(growthRateOverrideLerpInTimer - Time.deltaTime, 0);

			// With the timer at 2.5 of 5 seconds the factor sits halfway between 1 and the node's
			// target; at 0 it equals the target.
			growthRateFactorOverride = Mathf.Lerp(1, myTreeNode.growthRateFactorOverride, 1-(growthRateOverrideLerpInTimer/5f));
		}
	}

	void LateUpdate() {
		UpdateBounds();

		// The height check runs only on every tenth frame; a tree taller than 13 units unlocks the
		// achievement.
		if (Time.frameCount % 10 == 0) { // for speed
			if (fullBounds.size.y > 13.0f) {
				GameState.Instance.GooglePlay_UnlockAchievement_TallTree();
			}
		}
	}

	void UpdateBounds() {
		// update bounding box of whole tree

		if (parms.isRoots) {
			// Roots never update bounds, so they stay at their reset values.
			return;
		}

		Vector3 pos;

		Vector3 min = camBounds.min;
		Vector3 max = camBounds.max;

		Vector3 minFull = fullBounds.min;
		Vector3 maxFull = fullBounds.max;

		if (branches.Count > 0) {
			// Both boxes restart from one current branch end, so bounds can shrink as well as
			// grow; with no branches they keep the previous values.
			min = max = branches.ElementAt(branches.Count-1).Value.GetEndPos();
			minFull = min;
			maxFull = max;
		}
		
		foreach (TreeBranch branch in branches.Values) {
			// remove dead branches (which have scale 0) from camera bounds
			bool addToCamBounds = true;

			if (branch.IsDead()) {
				addToCamBounds = false;
			}

			// Depth window for camera bounds: maxDepth less 3 in chapters 2 to 4, plus 1. With
			// maxDepth 8 in chapter 2 the window is 6, so with currMaxDepth 10 branches shallower
			// than 4 drop out until the level is won.
			int levelToUse = maxDepth;

			if (GameState.Instance.chapterIndex == 2) {
				levelToUse -= 3;
			} else if (GameState.Instance.chapterIndex == 3 || GameState.Instance.chapterIndex == 4) {
				levelToUse -= 3;
			}

			levelToUse += 1;

			if (!LevelState.Instance.HasWonLevel() && (branch.depth < currMaxDepth - levelToUse)) {
				addToCamBounds = false; // remove lower branches from bounds when we start growing again after a tree decays and recycles itself
			}

			// The trunk contributes its base and every other branch its tip.
			if (branch.isTrunk) {
				pos = branch.GetStartPos ();
			} else {
				pos = branch.GetEndPos ();
			}
			
			if (addToCamBounds) {
				if (pos.x < min.x) {
					min.x = pos.x;
				} else if (pos.x > max.x) {
					max.x = pos.x;
				}
				if (pos.y > max.y) {
					max.y = pos.y;
				} else if (pos.y < min.y) {
					min.y = pos.y;
				}
			}

			// update full bounds
			if (pos.x < minFull.x) {
				minFull.x = pos.x;
			} else if (pos.x > maxFull.x) {
				maxFull.x = pos.x;
			}
			if (pos.y > maxFull.y) {
				maxFull.y = pos.y;
			} else if (pos.y < minFull.y) {
				minFull.y = pos.y;
			}
		}

		camBounds.SetMinMax(min, max);
		fullBounds.SetMinMax(minFull, maxFull);
	}

	#region placement stuff (seeds and gestural trunk)

	public void StartPlacement() {
		StartCoroutine(Placement());
	}

	/// <summary>
	/// Stops the placement coroutines and recycles without giving a seed back.
	/// </summary>
	public void CancelPlacement() {
		placementMode = false;
		StopAllCoroutines();
		RecycleMe_Internal(false);
	}
	
	IEnumerator Placement() {
		// placementMode turns on only after the frame ends.
		yield return new WaitForEndOfFrame();

		placementMode = true;
		
		if (LevelState.Instance.isTutorialTreenglish) {
			GameGUI.Instance.StopTutorialTreenglish();
		}

		// Each frame the tree follows the finger until it breaks through the surface, then growth
		// starts once the level allows planting and Planted has been called.
		while (true) {
			if (!brokeThroughSurface) {
				SetTreeAngleAndPosition();
				CheckBrokeThroughSurface();
			}

			if (LevelState.Instance.canPlant && planted) {
				Grow();
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// On a tree node, the tree sits on the node's circle facing the finger. Vector3.Angle is
	/// unsigned, so the sign of the dot with right picks the side, and a finger to the right gives
	/// a negative, clockwise angle. On a zone, the tree takes the zone's direction, its base is
	/// clamped onto the surface line, and the seed sits 0.05 above it.
	/// </summary>
	void SetTreeAngleAndPosition() {
		if (myTreeNode != null) {
			Vector2 treeCenter = myTreeNode.transform.position;

			Vector2 dirToSeedNormalized = (Vector2)(seed.fingerPos - myTreeNode.transform.position);

			float initialAngle = -Vector3.Angle(Vector3.up, dirToSeedNormalized);
			float angleSign = Mathf.Sign(Vector3.Dot(dirToSeedNormalized, Vector3.right));

			// resetting the rotation messes up the angle
			initialAngle = angleSign * initialAngle;	
			
			seed.transform.eulerAngles = transform.eulerAngles = new Vector3(0, 0, initialAngle);

			// Places the base partly inside larger nodes: radius 2 gives a factor of 0.85, so the
			// base sits 1.7 from the centre, while the seed sits 0.05 inside the surface.
			float radius = Mathf.Lerp(0.7f, 1, myTreeNode.radius / 4);
			transform.position = treeCenter + dirToSeedNormalized.normalized * (myTreeNode.radius * radius);

			seed.transform.position = treeCenter + dirToSeedNormalized.normalized * (myTreeNode.radius - 0.05f);
		} else if (myZone != null) {
			transform.eulerAngles = new Vector3(0, 0, myZone.direction);
			Vector3 newPos = Util.ClampToLine(seed.transform.position, myZone.surfaceLine);
			transform.position = newPos;
			seed.transform.position = newPos + (myZone.transform.rotation * Vector3.up) * 0.05f;
			Util.SetRotZ(seed.transform, myZone.direction);
		}
	}

	public void Planted() {
		planted = true;
	}

	public bool IsPlanted() {
		return planted;
	}

	/// <summary>
	/// For a zone the zone decides; for a tree node, breaking through means the finger has left the
	/// node's collider.
	/// </summary>
	void CheckBrokeThroughSurface() {
		if (brokeThroughSurface) {
			return;
		}

		if (myZone != null) {
			if (myZone.CheckBrokeThroughSurface(seed.fingerPos)) {
				BrokeThroughSurface();
			}
		} else if (myTreeNode != null) {
			if (!PruneUtil.IsInside(myTreeNode.collider2D, seed.fingerPos)) {
				BrokeThroughSurface();
			}
		}
	}

	// this also automatically initiates tree gestural growth
	void BrokeThroughSurface() {

		// Repeat calls are ignored, so the trunk is made and the seed told to decay only once per
		// break-through.
		if (brokeThroughSurface) {
			return;
		}

		if (trunkBranch == null) {
			MakeTree();
		}

		brokeThroughSurface = true;
		seed.DecayTree();

		GameGUI.Instance.ShowTreenglishEffect(transform.position);
	}

	// stops gestural growth when digging down into soil
	void ResetBrokeThroughSurface() {
		if (!brokeThroughSurface) {
			return;
		}

		// With the flag cleared, the Placement loop resumes positioning the tree from the finger.
		brokeThroughSurface = false;
		seed.transform.eulerAngles = Vector3.zero;

		GameGUI.Instance.HideTreenglishEffect();
	}

	public void Grow(float delay = 0) {
		StartCoroutine(Grow_Internal(delay));
	}

	IEnumerator Grow_Internal(float delay = 0) {
		// Once startedGrowing is set, later calls exit here until OnEnable clears it.
		if (startedGrowing) {
			yield break;
		}

		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		startedGrowing = true;
		currentlyGrowing = true;
		placementMode = false;
		startTime = Time.time;

		// Roots and auto-growing trees build their trunk here; player trees get theirs from
		// BrokeThroughSurface during placement.
		if (parms.isRoots || parms.autoGrow || forceAutogrow) {
			planted = true;
			MakeTree();

			if (parms.isRoots) {
				// Roots stop here: no sound, no growth watcher, and no seed accounting.
				yield break;
			}
		}

		if (myTreeNode != null) {
			// Parenting to the node makes the tree and seed follow it.
			seed.transform.parent = transform.parent = myTreeNode.transform;
		}

		// Camera bounds restart as a zero-size box at the base.
		camBounds.center = transform.position;
		camBounds.extents = Vector3.zero;

		// A player-planted tree uses up a seed from its node, or from its zone unless the tree is
		// red, and reports the planting to the level.
		if (IsPlayerPlanted()) {
			if (myTreeNode != null) {
				myTreeNode.DecrementSeeds();
			} else if (!parms.isRed && myZone != null) {
				myZone.Plant(this);
			}

			LevelState.Instance.PlantedTree(player);
		}

		if (!parms.isWhite) {
			StartCoroutine(GrowSound());
		}

		StartCoroutine(FinishedGrowing());

		if (LevelState.Instance.IsWind() && !parms.isWhite) {
			StartCoroutine(WindSoundLoop());
		}

		// grow roots in the opposite direction
		if (parms.rootsParms != null) {
			Vector3 rootsPos = transform.position;
			// Roots spawn at the same base turned 180 degrees and are set up with rootsParms as
			// the override.
			roots = player.treePrefab.Spawn(rootsPos, Quaternion.Euler(0, 0, transform.eulerAngles.z + 180));
			roots.Setup(null, parms.rootsParms);

			if (myTreeNode != null) {
				roots.transform.parent = myTreeNode.transform;
			}

			if (seed != null) {
				// Seed and roots are aligned to the trunk container's current angle, which
				// treenglish may have turned during placement.
				seed.transform.eulerAngles = Vector3.forward * trunkBranch.containerTransform.eulerAngles.z;
			}

			roots.transform.eulerAngles = Vector3.forward * (trunkBranch.containerTransform.eulerAngles.z + 180);
		}
	}

	IEnumerator FinishedGrowing() {
		// Red trees get no growth watcher.
		if (parms.isRed) {
			yield break;
		}

		// Polls every 0.1 seconds. A finished auto-grown tree with no fruit decays after one
		// second, and Decay then stops this loop. A lost tree is marked finished, its roots are
		// stopped and its audio silenced. Otherwise the grow sound is paused or resumed to match
		// whether any branch is growing.
		while (true) {
			if (finishedGrowing) {
				if (!isDecaying && forceAutogrow && currentFruitTotal == 0) {
					yield return new WaitForSeconds(1);
					Decay();
				}
			} else if (UpdateTreeLost()) {
				finishedGrowing = true;

				if (roots != null) {
					roots.StopGrowth();
				}

				audio.Stop();
			} else if (currentlyGrowing && !IsCurrentlyGrowing()) {
				PauseGrowSound();
				currentlyGrowing = false;
			} else if (!currentlyGrowing && IsCurrentlyGrowing()) {
				PlayGrowSound();
				currentlyGrowing = true;
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	public void StopGrowth() {
		// Stops this tree's coroutines and then each branch.
		StopAllCoroutines();

		foreach (TreeBranch branch in branches.Values) {
			branch.Stop();
		}
	}

	void MakeTree() {
		float angle = transform.eulerAngles.z;

		// The trunk is a pooled branch spawned at the tree's base and angle.
		TreeBranch branch = GetTreeBranch(parms.branchPrefab.Spawn(transform.position, Quaternion.Euler(0, 0, angle)).gameObject);
		branch.Setup(true, this, 0, null, -1f, false, true, 0f, false);

		trunkBranch = branch;

		// A hidden trunk still exists and grows; only its renderer is off.
		if (parms.hideTrunk) {
			branch.renderer.enabled = false;
		}

		if (ShouldGrowGesturalTrunk(branch)) {
			StartCoroutine(GrowGesturalTrunk());
		}
	}

	bool ShouldGrowGesturalTrunk(TreeBranch branch) {
		// Only a player tree in placement mode grows its trunk from the finger gesture.
		return !parms.isRoots && !parms.autoGrow && !forceAutogrow && placementMode && branch == trunkBranch;
	}
	
	IEnumerator GrowGesturalTrunk() {
		trunkBranch.ManualGrow();

		float gestureTime = 0;

		do {
			float dist;

			if (myTreeNode != null) {
				// dist is measured from the surface: distance to the node centre less its radius,
				// or distance to the zone's surface line, so it is negative below the surface.
				dist = Vector2.Distance(seed.fingerPos, myTreeNode.transform.position) - myTreeNode.radius;
			} else {
				dist = Util.DistToRay(myZone.surfaceLine, seed.fingerPos);
			}
			
			//always clamping to max dist of surface branch
			dist = Mathf.Min(dist, 0.5f); 
			
			// let the tree continue to grow as the finger continues to try to drag into the node
			if (dist > 0) {
				
			} 
			// otherwise reset tree to shoot upwards
			else if (dist < 0 && brokeThroughSurface) {
				trunkBranch.ManualGrow();

				ResetBrokeThroughSurface();
			}
			
			// when the gestural growth hits the max length for a surface branch, its broken through
			if (dist >= 0.5f) {
				BrokeThroughSurface();
			}

			// handle treenglish
			if (LevelState.Instance.allowTreenglish) {
				// calculate the angle of the tree towards the finger, angle is relative to the direction of tree growth set in planter
				Vector2 dirToSeed = (Vector2)(seed.fingerPos - transform.position);
				float seedTreeAngle = 0;

				// determine angle of tree from the center
				float angle = -Vector2.Angle(transform.rotation * Vector2.up, dirToSeed);
				
				float angleSign = Mathf.Sign(Vector2.Dot(dirToSeed, transform.rotation * Vector2.right));
				float maxTreenglishAngle = 16 * LevelState.Instance.GetTreenglishFactor();

				// if its a tree node
				if (myTreeNode != null) {
					angle = Mathf.Clamp(angleSign * 0.2f * angle, -maxTreenglishAngle, maxTreenglishAngle);
					seedTreeAngle = transform.eulerAngles.z + angle;
				} else {
					angle = Mathf.Clamp(angleSign * 0.2f * angle, -maxTreenglishAngle, maxTreenglishAngle);
					seedTreeAngle = transform.eulerAngles.z + angle;
				}
				
				// rotate the tree
				trunkBranch.containerTransform.eulerAngles = Vector3.forward * seedTreeAngle;

				// handle finger curve smoothing factor for the TreenglishEffect visuals
				float blurAmount = dist / 0.5f;
				// Maps the tilt to a 0 to 1 slider centred on 0.5: a full tilt with factor 1 gives
				// 1 or 0, and a zero maximum pins it at 0.5.
				float direction = maxTreenglishAngle == 0 ? 0.5f : angle/maxTreenglishAngle * 0.5f * LevelState.Instance.GetTreenglishFactor() + 0.5f;

				if (myTreeNode != null) {
					GameGUI.Instance.UpdateTreenglishEffect (transform.eulerAngles.z, blurAmount, direction);
				} else {
					GameGUI.Instance.UpdateTreenglishEffect (myZone.transform.eulerAngles.z, blurAmount, direction);
				}
			}

			yield return null;

			// update seed rotation on screen
			if (brokeThroughSurface) {
				seed.transform.rotation = Quaternion.Euler(Vector3.forward * trunkBranch.containerTransform.eulerAngles.z);

				gestureTime += Time.deltaTime;
			}
		} while (!planted);

		if (!planted) {
			seed.StopDrag();
		}

		GameGUI.Instance.HideTreenglishEffect();
	}

	#endregion

	public bool FruitInReserve() {
		return prunedFruitReserve > 0;
	}

	/// <summary>
	/// A negative amount may be passed; the reserve never goes below zero.
	/// </summary>
	public void FruitReserveAdd(int amt) {
		if (!IsFruitTree()) {
			return;
		}

		prunedFruitReserve = Mathf.Max(prunedFruitReserve + amt, 0);
	}

	public void FruitReserveAddPotential(TreeBranch branch) {

		if (!IsFruitTree()) {
			return;
		}

		// The branch's potential fruit goes into the reserve, for example when that branch is
		// pruned.
		int amt = branch.GetPotentialFruit();

		prunedFruitReserve = Mathf.Max(prunedFruitReserve + amt, 0);
	}

	/// <summary>
	/// Succeeds whenever any reserve exists, even if amt is larger: a reserve of 2 with 5 removed
	/// ends at 0 and still returns true.
	/// </summary>
	public bool FruitReserveRemove(int amt) {
		// return true if success, false otherwise
		if (!IsFruitTree()) {
			return false;
		}

		if (!FruitInReserve()) {
			return false;
		}

		prunedFruitReserve = Mathf.Max(prunedFruitReserve - amt, 0);

		return true;
	}

	public bool HasEnergy(float amt = 0) {
		// An amount of 0 asks for any positive energy; otherwise energy must be at least amt.
		return amt == 0 ? energy > 0 : energy >= amt;
	}

	public float GetEnergy() {
		return energy;
	}

	public void AddEnergy(float energyAmt, bool inShadow = false) {

		if (GameState.Instance.IsLastLevel()) {
			// On the last level heliotropism moves by the raw amount, before any scaling.
			AdjustHeliotropism(energyAmt);
		}

		// in teaser, use fixed time, except for the energy bud, which up their penalty
		// in shadow naturally up their penalty
		if (LevelState.Instance.isTeaser) {
			// In the teaser, light in shadow keeps 51 percent and light in sun 85 percent.
			energyAmt *= inShadow ? 0.51f : 0.85f;
		} else if (GameState.Instance.IsLastLevel()) {

			if (LevelState.Instance.postCivTouchedFirstStar) {
				energyAmt *= 1.1f;
			} else {
				energyAmt *= 0.66f;
			}
			
		} else {
			energyAmt *= GameState.Instance.GetChapterEnergyDecay(inShadow);
		}

		energy += energyAmt;
	}

	public void AddEnergyFirstLevel(float energyAmt, bool isOnMinibranch) {
		// After a win the gain drops to a tenth; a minibranch triples it and more, with a floor,
		// so 0.01 becomes 0.035 and then 0.05; other branches get half.
		if (LevelState.Instance.HasWonLevel()) {
			energyAmt *= 0.1f;
		} else if (isOnMinibranch) {
			energyAmt *= 3.5f;
			energyAmt = Mathf.Max(energyAmt, 0.05f);
		} else {
			energyAmt *= 0.5f;
		}
		
		energy += energyAmt;
	}

	/// <summary>
	/// Never overdraws: with 0.3 stored and 0.5 asked for, it returns 0.3 and leaves 0.
	/// </summary>
	public float UseEnergy(float amt) {
		// return amount used
		float used = Mathf.Min(energy, amt);
		
		energy = Mathf.Max(energy - amt, 0);

		return used;
	}

	IEnumerator DebugEnergy() {
		float scale = 4.0f;
		Vector3 currPosBase = Vector3.zero;

		float startTime = Time.time;
		float time = 0.0f;
		while (true) {
			// Time loops through 0 to 4 every 8 seconds, sweeping x from -2 to 2 while the line
			// height tracks energy divided by 4.
			time = Mathf.Repeat((Time.time - startTime) / 2, 4.0f);
			currPosBase.y = -1f;
			Vector3 currPos = new Vector3(-2+time, energy/scale + currPosBase.y, 0);

			currPosBase.x = currPos.x;

			if (time != 0 && time < 4) {
				Util.DrawLine(currPosBase, currPos, new Color(0, 0, 1, 0.5f), 6);
			}
			Util.Print(energy);
			yield return null;
		}
	}

	public void OnWin(float delay) {
		StartCoroutine(OnWin_Internal(delay));
	}

	IEnumerator OnWin_Internal(float delay) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		foreach (TreeBranch branch in branches.Values) {
			if (branch != null) {
				branch.OnWin();
			}
		}
	}

	public TreeBranch GetTreeBranch(GameObject obj) {
		// Searches the object and its children for the branch component.
		return obj.GetComponentInChildren<TreeBranch> ();
	}

	public TreeBranch[] GetTreeBranches() {
		return branchesArray;
	}

	public TreeBranch GetTreeBranch(int id) {
		// Returns null for an id not in the dictionary.
		return branches.ContainsKey(id) ? branches[id] : null;
	}

	public Bounds GetCamBounds() {
		return camBounds;
	}

	public Bounds GetFullBounds() {
		return fullBounds;
	}

	public bool IsInFullBounds(Bounds bounds) {
		return fullBounds.Intersects(bounds);
	}
	
	bool IsCurrentlyGrowing () {
		foreach (TreeBranch branch in branches.Values) {
			// The bool test also skips branches Unity has destroyed.
			if (branch && branch.currentlyGrowing) {
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsTreeLost() {
		return treeIsLost;
	}
	
	public bool UpdateTreeLost() {
		if (treeIsLost) {
			return true;
		}
		// Lost when no branch can grow, so an empty dictionary counts as lost.
		foreach (TreeBranch branch in branches.Values) {
			if (branch && branch.CanGrow()) {
				return false;
			}
		}
		treeIsLost = true;
		return true;
	}

	public bool IsInfected() {
		foreach (TreeBranch branch in branches.Values) {
			if (branch != null && branch.infected) {
				return true;
			}
		}
		return false;
	}
	
	Vector3 GetCenter() {
		// Two units along branch 0's up direction from the tree's base.
		return transform.position + branches[0].transform.rotation * Vector3.up * 2;
	}
	
	IEnumerator GrowSound() {
		if (parms.isRoots || audio == null) {
			yield break;
		}
		
		// Stops earlier tweens on this object so they cannot override the new volume and pitch.
		iTween.Stop(gameObject);
		
		if (parms.plantClips.Length > 0) {
			audio.volume = UnityEngine.Random.Range(0.075f, 0.15f);
			audio.pitch = 1;
			// Reseeding the shared generator with the frame count changes the sequence any later
			// random call sees.
			Util.SetRandomSeed(Time.frameCount);
			audio.clip = parms.plantClips[UnityEngine.Random.Range(0, parms.plantClips.Length)];
			audio.Play();
		}
		
		WindSound(UnityEngine.Random.Range(0.05f, 0.2f));

		yield return new WaitForSeconds(1);
		
		if (IsTreeLost()) {
			audio.Stop();
			yield break;
		}

		// After the planting clip and one second, the loop fades in to volume 0.08 over one
		// second, then rises to pitch 2.5 while fading to silence over eight seconds before
		// stopping.
		float startPitch = 1;
		float endPitch = 2.5f;

		float startVolume = 0.08f;
		float endVolume = 0;

		audio.clip = parms.growLoopClip;
		audio.loop = true;

		audio.volume = 0;
		audio.pitch = 1;
		audio.Play();

		iTween.AudioTo(gameObject, iTween.Hash("pitch", startPitch, "volume", startVolume, "easetype", iTween.EaseType.easeInQuad, "time", 1));
		
		yield return new WaitForSeconds(1);
		
		iTween.AudioTo (gameObject, iTween.Hash ("pitch", endPitch, "volume", endVolume, "easetype", iTween.EaseType.easeInOutQuad, "time", 8));

		yield return new WaitForSeconds(8);

		audio.Stop();
	}
	
	void PauseGrowSound() {
		audio.Pause();
	}
	
	void PlayGrowSound() {
		audio.Play();
	}
	
	public void FadeGrowSound(float time) {
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0, "easetype", iTween.EaseType.easeInQuad, "time", time));
	}
	
	IEnumerator WindSoundLoop() {
		while (true) {
			// Waits four to eight seconds between wind sounds, for as long as the tree's
			// coroutines run.
			yield return new WaitForSeconds(UnityEngine.Random.Range(4.0f, 8.0f));
			WindSound();
		}
	}

	void WindSound(float volumeOverride = -1) {

	}

	public void OnPruned(TreeBranch branch) {
		// On the main menu the event fires once per tree life; elsewhere it fires on every prune.
		if (GameState.Instance.IsLevelMainMenu()) {
			if (hasPruned) {
				return;
			}

			hasPruned = true;
			onPruned.Invoke();
		} else {
			hasPruned = true;
			onPruned.Invoke();
		}
	}

	public TreeNode GetTreeNode() {
		return myTreeNode;
	}

	public void Decay(float time = 1.5f) {
		// Doubled in chapter 2 and later, so the default 1.5 becomes 3; a time of 0 stays 0 and
		// still takes the instant path.
		if (GameState.Instance.chapterIndex >= 2) {
			time *= 2;
		}

		// Further calls are ignored until Decay_Internal clears the flag.
		if (isDecaying) {
			return;
		}

		if (parms.isWhite) {
			whiteTreeEffect.Stop();
		}

		isDecaying = true;

		if (GameState.Instance.activeTree == this) {
			GameState.Instance.activeTree = null;
		}

		// Ends the growth watcher, sounds and gesture loop before decay starts.
		StopAllCoroutines();

		if (IsFruitTree()) {
			// Fruit this tree cashed in is taken back off the player's score.
			GameState.Instance.player.UpdateFruitScore(-fruitCashedIn);
		}

		fruitCashedIn = currentFruitTotal = currentRegularFruitTotal = 0;

		if (parms.instantDecay || time == 0) {
			StartCoroutine(InstantDecay());
		} else {
			StartCoroutine(Decay_Internal(time));
		}
	}
	
	IEnumerator InstantDecay() {
		yield return new WaitForEndOfFrame();

		// Seed and roots decay at once, and a player-planted tree's seed goes back to its node or
		// zone.
		if (seed != null) {
			seed.Decay(0);
		}

		if (!parms.isRoots && roots != null) {
			roots.Decay(0);
		}

		if (IsPlayerPlanted()) {
			if (myTreeNode != null) {
				myTreeNode.IncrementSeeds();
			} else if (myZone != null) {
				myZone.IncrementSeeds();
			}
		}

		RecycleMe();
	}

	IEnumerator Decay_Internal(float time) {
		// Only active branches get a decay call, and the dictionary is emptied right after, so
		// branch queries see no branches from here on.
		foreach (TreeBranch branch in branches.Values) {
			if (branch != null && branch.gameObject.activeInHierarchy) {
				branch.Decay(time);
			}
		}

		branches.Clear();

		if (seed != null) {
			seed.Decay(time);
		}

		if (!parms.isRoots && roots != null) {
			roots.Decay(time);
		}

		// Recycling starts at half the decay time: with time 3, branches decay over 3 seconds and
		// the tree recycles after 1.5.
		yield return new WaitForSeconds(time * 0.5f);

		isDecaying = false;

		RecycleMe();
	}

	void RecycleMe() {
		if (trunkBranch != null) {
			trunkBranch.RecycleMe();
		}

		// Update completes the recycle once the trunk reports it is recycled.
		markedForRecycle = true;
	}

	void RecycleMe_Internal(bool updateSeeds = true) {
		markedForRecycle = false;

		// update seeds
		if (updateSeeds) {
			// A tree on a node always returns its seed. In a zone, a player tree returns its seed,
			// while an auto-grown non-roots tree puts the zone to sleep for 0.5.
			if (myTreeNode != null) {
				myTreeNode.IncrementSeeds();
			} else if (myZone != null) {
				
				if (IsPlayerPlanted()) {
					myZone.IncrementSeeds();
				} else if (forceAutogrow && !parms.isRoots) {
					myZone.MakeDormant(0.5f);
				}
			}
		}

		// clean up possible errors
		if (GameState.DEBUG_MODE && transform.childCount > 1) {
			throw new UnityException();
		}

		// recycle trees
		this.Recycle();

		// Roots were never added to the tree list, so only other trees are removed.
		if (!parms.isRoots) {
			GameState.Instance.trees.RemoveSwapLast(this);
		}

		if (myTreeNode != null) {
			myTreeNode.RemoveTree(this);
		}

		StopAllCoroutines();
		iTween.Stop(gameObject);
	}

	public bool IsPlayerPlanted() {
		// Roots, auto-growing and force-autogrowing trees do not count as player-planted.
		return !parms.isRoots && !parms.autoGrow && !forceAutogrow;
	}

	public bool IsFruitTree() {
		// Trees in meta levels never count as fruit trees, whatever their parms say.
		if (LevelState.Instance.isMeta) {
			return false;
		}

		return parms.hasFruit;
	}

	public void UpdateFruitCashedIn(int amt) {
		fruitCashedIn += amt;
	}

	void TogglePause(bool value) {
		paused = value;
	}

	public bool CanBranch() {
		if (!planted) {
			return false;
		}

		if (LevelState.Instance.isMeta) {
		}

		// With maxBranches 375, the tree can branch while it has up to 374 branches.
		if (branches.Count >= maxBranches) {
			return false;
		}
		
		return true;
	}

	public Zone GetZone() {
		return myZone;
	}

	public bool IsBoosted() {
		foreach (TreeBranch branch in branches.Values) {
			if (branch.boosted) {
				return true;
			}
		}

		return false;
	}

	public float GetHeliotropism() {
		return currHeliotropism;
	}

	public void AdjustHeliotropism(float amt) {
		currHeliotropism += amt;
	}

	/// <summary>
	/// Walks down the first-child chain from the trunk and returns, at the first level that has
	/// one, a child that is not solo and lies on the requested side. Returns null when the chain
	/// ends or there is no trunk.
	/// </summary>
	public TreeBranch GetFirstNonTrunkBranch(bool right) {
		TreeBranch currBranch = trunkBranch;

		while (true) {
			if (currBranch == null) {
				return null;
			}

			for (int i = 0; i < currBranch.directChildren.Count; i++) {
				TreeBranch child = currBranch.directChildren[i];
				
				if (!child.IsSolo() && right == child.IsRight()) {
					return child;
				}
			}

			if (currBranch.directChildren.Count > 0) {
				currBranch = currBranch.directChildren[0];
			} else {
				return null;
			}
		}
	}

	public static void Cleanup() {
		for (int i = 0; i < meshesToCleanup.Count; i++) {
			if (meshesToCleanup[i] != null) {
				Destroy(meshesToCleanup[i]);
			}
		}
	}

	public bool IsVisible() {
		// Compares full bounds with the main camera's orthographic view.
		return fullBounds.Intersects(Util.GetOrthographicBounds(Camera.main));
	}

	public BranchParms GetBranchParms() {
		// The override applies only in meta levels; elsewhere the tree's own parms are used.
		if (LevelState.Instance.isMeta && branchParmsOverride != null) {
			return branchParmsOverride;
		}

		return parms.branchParms;
	}

	void GenerateRandomBranchParms() {
		// Works on a copy, so the branch parms asset shared by other trees is left unchanged.
		branchParmsOverride = UnityEngine.Object.Instantiate(parms.branchParms);
		branchParmsOverride.name = "random";
		branchParmsOverride.heliotropism = UnityEngine.Random.Range(-10f, 10f);

		branchParmsOverride.branchAngles = GenerateCurveBasedOnBranchDepth(5f, 90f);
		branchParmsOverride.angleRandom = UnityEngine.Random.Range(0f, 90f);

		branchParmsOverride.maxAngleRelativeToParent = UnityEngine.Random.Range(15f, 135f);
		branchParmsOverride.minAngleRelativeToSister = UnityEngine.Random.Range(3f, 90f);

		branchParmsOverride.lengthVariance = UnityEngine.Random.Range(0f, 1f);
		branchParmsOverride.widthVariance = UnityEngine.Random.Range(0f, 1f);

		branchParmsOverride.branchLengthenTimeVariance = UnityEngine.Random.Range(0f, 1f);
		branchParmsOverride.branchSplitTimeVariance = UnityEngine.Random.Range(0f, 1f);
		branchParmsOverride.branchSplitTimeRatio = UnityEngine.Random.Range(0f, 1f);

		// smaller amt -> skip branch over continuing
		branchParmsOverride.chanceSkipBranch = GenerateCurveBasedOnBranchDepth(0f, 1f);
		branchParmsOverride.chanceContinueTrunk = GenerateCurveBasedOnBranchDepth(0f, 1f);

		branchParmsOverride.startThicknessRatio = UnityEngine.Random.Range(0f, 1f);

		// Randomize depth per level
		branchParmsOverride.enableBranchesPerDepth = Util.Cointoss();
		if (branchParmsOverride.enableBranchesPerDepth) {
			branchParmsOverride.branchesPerDepth = GenerateCurveBasedOnBranchDepth(0.75f, 10f);
		}

		branchParmsOverride.ratioOfMaxAngleToStartCurving = UnityEngine.Random.Range(0f, 1f);
		branchParmsOverride.maxCurveAmount = UnityEngine.Random.Range(0f, 1f);
		branchParmsOverride.miniBranchChance = UnityEngine.Random.Range(0f, 1f);
		branchParmsOverride.miniBranchMinDepth = UnityEngine.Random.Range(0, 10);
		branchParmsOverride.maxMiniBranchesPerBranch = UnityEngine.Random.Range(1, 10);
		branchParmsOverride.miniBranchFruitChance = UnityEngine.Random.Range(0f, 1f);

		branchParmsOverride.branchWidths = GenerateCurveBasedOnBranchDepth(0.15f, 0.5f, true, 0.01f, 0.05f);
		branchParmsOverride.branchLengths = GenerateCurveBasedOnBranchDepth(0.5f, 3f, true, 0.05f, 0.2f);
		branchParmsOverride.maxWidth = GenerateCurveBasedOnBranchDepth(0.33f, 1f, true, 0.02f, 0.1f);
		branchParmsOverride.maxLength = GenerateCurveBasedOnBranchDepth(0.75f, 5f, true, 0.1f, 0.66f);
		
		branchParmsOverride.minLengthToSplit = UnityEngine.Random.Range(0.05f, 0.5f);
		
		branchParmsOverride.extraGrowthAccel = GenerateCurveBasedOnBranchDepth(0.001f, 0.25f);
		branchParmsOverride.extraGrowthMaxRate = GenerateCurveBasedOnBranchDepth(0.01f, 1f);
		branchParmsOverride.extraThickenAccel = GenerateCurveBasedOnBranchDepth(0.001f, 0.25f);
		branchParmsOverride.extraThickenMaxRate = GenerateCurveBasedOnBranchDepth(0.01f, 1f);
	}

	/// <summary>
	/// Builds 21 keys at depths 0 to 20. Smooth curves ease from a value in min to max toward a
	/// value in min2 to max2: starting at 0.3 and ending at 0.03, key 10 is 0.165. Non-smooth
	/// curves draw each key independently from min to max.
	/// </summary>
	AnimationCurve GenerateCurveBasedOnBranchDepth(float min, float max, bool smooth = false, float min2 = 0, float max2 = 0) {
		AnimationCurve curve = new AnimationCurve();
		float val = UnityEngine.Random.Range(min, max);
		float val2 = UnityEngine.Random.Range(min2, max2);

		for (int i = 0; i <= 20; i++) {
			if (smooth) {
				curve.AddKey(i, Mathf.SmoothStep(val, val2, i/20f));
			} else {
				curve.AddKey(i, UnityEngine.Random.Range(min, max));
			}
		}

		return curve;
	}

	public void Ping() {
		if (pinged) {
			return;
		}

		// The 0.25 goes through AddEnergy's scaling, and each accepted ping raises the branch cap
		// by 5.
		AddEnergy(0.25f);
		maxBranches += 5;

		StartCoroutine(Ping_Internal());
	}

	IEnumerator Ping_Internal() {
		pinged = true;
		yield return new WaitForSeconds(1.0f);
		pinged = false;
	}

	/// <summary>
	/// True only if every live branch passes its own check and at least one non-trunk stump exists.
	/// </summary>
	public bool IsCleanShaven() {
		bool oneStump = false;
		foreach (TreeBranch b in branches.Values) {
			if (b == null) {
				continue;
			}

			if (b.IsStump() && !b.isTrunk) {
				oneStump = true;
			}

			if (!b.IsCleanShaven()) {
				return false;
			}
		}

		return oneStump;
	}

	public bool IsCloseCall() {
		if (currentFruitTotal == 0) {
			return false;
		}

		float infected = 0;
		float total = 0;
		foreach (TreeBranch b in branches.Values) {
			if (b == null) {
				continue;
			}

			float area = b.GetArea();

			if (b.infected || b.fullyInfected) {
				infected += area;
			}

			total += area;
		}

		// Infected or fully infected branch area over total area; 5 of 10 gives 0.5, which counts
		// as a close call.
		float ratio = infected / total;

		return ratio > 0.4f;
	}

	public IEnumerator ReleasePollen(Zone targetZone) {
		foreach (TreeBranch b in branches.Values) {
			if (b.HasPollen(targetZone)) {
				b.ReleasePollen(targetZone);
			}
		}

		// After 3.3 seconds the release counts as waking another tree, and the second such wake
		// unlocks the achievement.
		yield return new WaitForSeconds(3.3f);

		numOtherTreesWokenUp++;
		if (numOtherTreesWokenUp == 2)
			GameState.Instance.GooglePlay_UnlockAchievement_RiseAndShine(false);
	}

	public static TreeBranch Get(int id) {
		// Looks the id up only in the first registered tree.
		return GameState.Instance.trees[0].GetBranch(id);
	}

	public TreeBranch GetBranch(int id) {
		// Matches on each branch's own id field by linear scan, rather than on the dictionary key
		// as GetTreeBranch does.
		foreach (TreeBranch b in branches.Values) {
			if (b.id == id) {
				return b;
			}
		}

		return null;
	}

}
