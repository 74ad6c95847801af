using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One branch of a tree, the component of the tree's branch prefab. A branch is a tapered quad
/// mesh that lengthens and thickens over its depth's times, bends toward the light, splits at its
/// end into children nested under it, flowers from the tree's energy, can be pruned to a stump and
/// decays back to its pool.
/// </summary>
public class TreeBranch : LittleMissBehaviour {

	// children ids are parent.id * MAX_CHILDREN + 1.. when the tree uses ordered ids
	const int MAX_CHILDREN = 4;
	const int ROUND_ROBIN_SIZE = 4;
	const float START_LENGTH = 0.02f;
	const float MAX_MANUAL_LENGTH = 0.5f;
	const float TIP_TAPER = 0.6f;
	// energy a growing or leafy tip collects each second, and what a flower costs
	const float TIP_ENERGY = 0.03f;
	const float FRUIT_ENERGY = 1f;
	// how far the treenglish swipe may bend the trunk, in degrees
	const float MAX_SWIPE_ANGLE = 20f;
	const float PRUNE_FALL_DIST = 3f;
	const float CLEAN_SHAVE_LENGTH = 0.1f;
	// an infected branch is fully infected, and passes it on, after this many seconds
	const float INFECTION_SPREAD_TIME = 1.5f;
	static readonly Color32 INFECTED_COLOR = new Color32(200, 0, 0, 255);
	const float GODRAY_FRUIT_DELAY = 0.5f;
	// degrees an obstacle or attract node turns a branch each time it acts on it
	const float AVOID_STEP = 3f;
	const float STRONG_AVOID_STEP = 9f;
	const float ATTRACT_STEP = 4f;
	const float MAX_BENT_ANGLE = 90f;
	const float SAW_CUT_RATIO = 0.5f;
	const float POLLEN_WAIT = 1f;
	const float POLLEN_FLIGHT_TIME = 2f;
	// how far above a tip another branch casts shade on it
	const float SHADE_HEIGHT = 10f;
	const int SHADE_CHECK_FRAMES = 60;
	// how near a tip must come to the secret star to grow its flower
	const float SECRET_STAR_REACH = 0.5f;

	public Transform containerTransform;

	[HideInInspector] public Tree tree;
	[HideInInspector] public int depth;
	[HideInInspector] public int id;
	[HideInInspector] public bool isTrunk;
	[HideInInspector] public List<TreeBranch> directChildren = new List<TreeBranch>();
	[HideInInspector] public List<Fruit> myFruit = new List<Fruit>();
	[HideInInspector] public bool prunedOff;
	[HideInInspector] public bool infected;
	[HideInInspector] public bool fullyInfected;
	[HideInInspector] public bool currentlyGrowing;
	[HideInInspector] public bool boosted;
	[HideInInspector] public bool recycled;
	[HideInInspector] public Collider2D windVolume;

	TreeBranch parent;
	bool isMiniBranch;
	bool canSplit;
	bool isContinuation;
	bool hasSplit;
	bool manualGrow;
	bool isStump;
	bool won;
	bool decaying;
	bool noFruit;
	bool inShadow;

	float length;
	float width;
	float targetLength;
	float targetWidth;
	float growthTime;
	float thickenTime;
	float splitRatio;
	float startDelay;
	float relativeAngle;

	float swipeAngle;
	float swipeTime;
	float swipeTimer;

	Mesh mesh;
	Color32[] infectedColors = new Color32[4];
	float infectedTime;
	GodRay godRay;
	bool hadGodRayFruit;
	Obstacle reflectionObstacle;

	void Awake() {
		if (containerTransform == null) {
			containerTransform = transform;
		}
	}

	void OnEnable() {
		tree = null;
		parent = null;
		directChildren.Clear();
		myFruit.Clear();
		prunedOff = infected = fullyInfected = currentlyGrowing = boosted = recycled = false;
		hasSplit = manualGrow = isStump = won = decaying = hadGodRayFruit = inShadow = false;
		godRay = null;
		reflectionObstacle = null;
		windVolume = null;
		length = width = 0f;
		swipeTimer = swipeTime = infectedTime = 0f;
		transform.localScale = Vector3.one;
		if (mesh != null) {
			mesh.colors32 = new Color32[0];
		}
	}

	/// <summary>
	/// Starts the branch: the trunk keeps the rotation it was spawned with (angle -1), the others
	/// are nested at their parent's end, turned by angle from it, and start growing after delay.
	/// </summary>
	public void Setup(bool _isTrunk, Tree _tree, int _depth, TreeBranch _parent, float _angle, bool _isMiniBranch, bool _canSplit, float _delay, bool _isContinuation) {
		isTrunk = _isTrunk;
		tree = _tree;
		depth = _depth;
		parent = _parent;
		isMiniBranch = _isMiniBranch;
		canSplit = _canSplit;
		startDelay = _delay;
		isContinuation = _isContinuation;

		BranchParms parms = tree.GetBranchParms();
		id = parent == null ? 0 : (parms.useOrderedIDs ? parent.id * MAX_CHILDREN + parent.directChildren.Count + 1 : tree.nextOpenBranchID++);
		tree.SetRandomSeed(this);

		if (parent == null) {
			transform.parent = tree.transform;
		} else {
			transform.parent = parent.containerTransform;
			transform.localPosition = new Vector3(0f, parent.length, 0f);
			transform.localRotation = Quaternion.Euler(0f, 0f, _angle);
			relativeAngle = _angle;
			parent.directChildren.Add(this);
		}

		float lengthVariance = 1f + UnityEngine.Random.Range(-parms.lengthVariance, parms.lengthVariance);
		float widthVariance = 1f + UnityEngine.Random.Range(-parms.widthVariance, parms.widthVariance);
		targetLength = parms.branchLengths.Evaluate(depth) * lengthVariance;
		targetWidth = parms.branchWidths.Evaluate(depth) * widthVariance;

		BranchDepthParms depthParms = parms.branchDepths[Mathf.Min(depth, parms.branchDepths.Length - 1)];
		growthTime = depthParms.growthTime * (1f + UnityEngine.Random.Range(-parms.branchLengthenTimeVariance, parms.branchLengthenTimeVariance) * 0.5f);
		thickenTime = depthParms.thickenTime;
		splitRatio = Mathf.Clamp01(parms.branchSplitTimeRatio + UnityEngine.Random.Range(-parms.branchSplitTimeVariance, parms.branchSplitTimeVariance) * 0.25f);
		noFruit = isMiniBranch && UnityEngine.Random.value >= parms.miniBranchFruitChance;

		length = START_LENGTH;
		width = targetWidth * parms.startThicknessRatio;
		currentlyGrowing = true;

		tree.branches[id] = this;
		tree.currMaxDepth = Mathf.Max(tree.currMaxDepth, depth);

		if (mesh == null) {
			mesh = meshFilter.mesh;
			Tree.meshesToCleanup.Add(mesh);
		}
		BuildMesh();
	}

	void Update() {
		if (tree == null || decaying) {
			return;
		}

		if (startDelay > 0f) {
			startDelay -= Time.deltaTime;
			return;
		}

		if (manualGrow && !tree.IsPlanted()) {
			FollowFinger();
		} else if (!prunedOff && !isStump && !tree.paused) {
			Grow();
		}

		if (infected) {
			UpdateInfection();
		}
		if (LevelState.Instance.IsWindVolumes()) {
			windVolume = Array.Find(LevelState.Instance.windVolumes, v => v.OverlapPoint(GetEndPos()));
		}

		UpdateSwipe();
		BuildMesh();
	}

	#region growth

	/// <summary>
	/// While the seed is dragged the trunk follows the finger out of the ground; it grows on its
	/// own once the tree is planted.
	/// </summary>
	public void ManualGrow() {
		manualGrow = true;
	}

	void FollowFinger() {
		float dist = Vector2.Dot(tree.seed.fingerPos - transform.position, transform.up);
		length = Mathf.Clamp(dist, START_LENGTH, MAX_MANUAL_LENGTH);
	}

	void Grow() {
		BranchParms parms = tree.GetBranchParms();
		float rate = tree.growthRateFactorOverride > 0f ? tree.growthRateFactorOverride : 1f;
		float dt = Time.deltaTime * rate;

		if (currentlyGrowing) {
			length = Mathf.MoveTowards(length, targetLength, targetLength / growthTime * dt);
			width = Mathf.MoveTowards(width, targetWidth, targetWidth / thickenTime * dt);
			Bend(parms, dt);

			if (length >= targetLength && width >= targetWidth) {
				currentlyGrowing = false;
			}
		} else if (won) {
			// after the win the branches fill out toward their full size
			length = Mathf.MoveTowards(length, parms.maxLength.Evaluate(depth), parms.extraGrowthMaxRate.Evaluate(depth) * dt);
			width = Mathf.MoveTowards(width, parms.maxWidth.Evaluate(depth), parms.extraThickenMaxRate.Evaluate(depth) * dt);
		}
		if (!hasSplit && length >= targetLength * splitRatio) {
			Split(parms);
		}

		foreach (TreeBranch child in directChildren) {
			child.transform.localPosition = new Vector3(0f, length, 0f);
		}

		if (IsTip()) {
			CollectEnergy(dt);
			TryFlower();
			TrySecretFlower();
		}
	}

	/// <summary>
	/// Turns the growing branch toward the light by the tree's heliotropism, degrees a second,
	/// keeping within maxAngleRelativeToParent of its parent.
	/// </summary>
	void Bend(BranchParms parms, float dt) {
		if (IsReflecting() || (isTrunk && (manualGrow || swipeTimer < swipeTime))) {
			return;
		}

		float toLight = Mathf.DeltaAngle(transform.eulerAngles.z, 0f);
		float turn = Mathf.Clamp(toLight, -1f, 1f) * tree.GetHeliotropism() * dt;
		if (parent == null) {
			transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + turn);
		} else {
			relativeAngle = Mathf.Clamp(relativeAngle + turn, -parms.maxAngleRelativeToParent, parms.maxAngleRelativeToParent);
			transform.localRotation = Quaternion.Euler(0f, 0f, relativeAngle);
		}
	}

	/// <summary>
	/// Splits into children: as many as branchesPerDepth says (two otherwise), each turned by
	/// branchAngles plus angleRandom from this branch, alternating sides, at most
	/// maxAngleRelativeToParent from it and minAngleRelativeToSister from each other; a child is
	/// skipped by chanceSkipBranch, and chanceContinueTrunk adds one straight on. From
	/// miniBranchMinDepth on, up to maxMiniBranchesPerBranch mini-branches sprout by
	/// miniBranchChance, also past the tree's max depth; they do not split. A tip refused only by the
	/// tree's branch cap splits once a prune or a ping makes room.
	/// </summary>
	void Split(BranchParms parms) {
		if (canSplit && !tree.CanBranch()) {
			return;
		}
		hasSplit = true;
		if (!canSplit) {
			return;
		}

		tree.SetRandomSeed(this, 1);
		int count = depth >= tree.maxDepth ? 0 : (parms.enableBranchesPerDepth ? Mathf.RoundToInt(parms.branchesPerDepth.Evaluate(depth)) : 2);
		List<float> angles = new List<float>();
		if (depth < tree.maxDepth && UnityEngine.Random.value < parms.chanceContinueTrunk.Evaluate(depth)) {
			angles.Add(UnityEngine.Random.Range(-parms.angleRandom, parms.angleRandom));
		}

		float side = Util.RandomSign();
		for (int i = 0; i < count; i++) {
			float angle = side * (parms.branchAngles.Evaluate(depth) + UnityEngine.Random.Range(-parms.angleRandom, parms.angleRandom));
			angle = Mathf.Clamp(angle, -parms.maxAngleRelativeToParent, parms.maxAngleRelativeToParent);
			side = -side;
			if (UnityEngine.Random.value < parms.chanceSkipBranch.Evaluate(depth)) {
				continue;
			}
			if (angles.Exists(a => Mathf.Abs(Mathf.DeltaAngle(a, angle)) < parms.minAngleRelativeToSister)) {
				continue;
			}
			angles.Add(angle);
		}

		int branchCount = angles.Count;
		for (int i = 0; i < parms.maxMiniBranchesPerBranch && depth >= parms.miniBranchMinDepth; i++) {
			float angle = UnityEngine.Random.Range(-parms.maxAngleRelativeToParent, parms.maxAngleRelativeToParent);
			if (UnityEngine.Random.value < parms.miniBranchChance && !angles.Exists(a => Mathf.Abs(Mathf.DeltaAngle(a, angle)) < parms.minAngleRelativeToSister)) {
				angles.Add(angle);
			}
		}

		for (int i = 0; i < angles.Count; i++) {
			if (directChildren.Count >= MAX_CHILDREN || !tree.CanBranch()) {
				break;
			}
			TreeBranch child = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(transform.position, transform.rotation).gameObject);
			child.Setup(false, tree, depth + 1, this, angles[i], isMiniBranch || i >= branchCount, i < branchCount, 0f, branchCount == 1);
		}
	}

	/// <summary>
	/// The treenglish swipe bends the trunk sideways against the swipe over swipeTime.
	/// </summary>
	public void Swipe(Vector2 swipePower, float _swipeTime) {
		swipeAngle = Mathf.Clamp(-swipePower.x * MAX_SWIPE_ANGLE / 8f, -MAX_SWIPE_ANGLE, MAX_SWIPE_ANGLE);
		swipeTime = Mathf.Max(_swipeTime, 0.01f);
		swipeTimer = 0f;
	}

	void UpdateSwipe() {
		if (swipeTimer >= swipeTime) {
			return;
		}
		float step = Mathf.Min(Time.deltaTime, swipeTime - swipeTimer);
		swipeTimer += step;
		transform.rotation = Quaternion.Euler(0f, 0f, transform.eulerAngles.z + swipeAngle * step / swipeTime);
	}

	public void Stop() {
		currentlyGrowing = false;
		hasSplit = true;
	}

	/// <summary>
	/// A branch can still grow while it lengthens, waits to start or has yet to split.
	/// </summary>
	public bool CanGrow() {
		if (IsDead() || isStump) {
			return false;
		}
		return currentlyGrowing || startDelay > 0f || (!hasSplit && canSplit && depth < tree.maxDepth);
	}

	public bool IsDead() {
		return prunedOff || fullyInfected || recycled || decaying;
	}

	/// <summary>
	/// Spreads per-branch work over frames: true on one frame in size (ROUND_ROBIN_SIZE by
	/// default), the frame given by index, or this branch's own turn.
	/// </summary>
	public bool IsRoundRobinTurn(int index = -1, int size = -1) {
		if (size <= 0) {
			size = ROUND_ROBIN_SIZE;
		}
		int turn = index >= 0 ? index % size : Time.frameCount % size;
		return id % size == turn;
	}

	#endregion

	#region geometry

	public Vector3 GetStartPos() {
		return transform.position;
	}

	public Vector3 GetEndPos(bool reflect = false) {
		return transform.position + transform.up * length;
	}

	public Vector3 GetMidPos(bool reflect = false) {
		return transform.position + transform.up * (length * 0.5f);
	}

	public bool IntersectsLine(Vector2 start, Vector2 end, ref Vector2 intersection) {
		return Util.LineIntersection(GetStartPos(), GetEndPos(), start, end, ref intersection);
	}

	public float GetArea() {
		return length * width * (1f + TIP_TAPER) * 0.5f;
	}

	public bool IsRight() {
		return relativeAngle < 0f;
	}

	public bool IsSolo() {
		return isContinuation;
	}

	public bool IsStump() {
		return isStump;
	}

	/// <summary>
	/// The trunk, or a stump cut close to its base.
	/// </summary>
	public bool IsCleanShaven() {
		return isTrunk || (isStump && length <= CLEAN_SHAVE_LENGTH);
	}

	public bool IsOnMinibranch() {
		return isMiniBranch;
	}

	bool IsTip() {
		return directChildren.Count == 0 && !IsDead() && !isStump;
	}

	void BuildMesh() {
		if (mesh == null) {
			return;
		}
		float bottom = width * 0.5f;
		float top = directChildren.Count == 0 ? bottom * TIP_TAPER : bottom;
		mesh.vertices = new Vector3[] {
			new Vector3(-bottom, 0f, 0f), new Vector3(bottom, 0f, 0f), new Vector3(top, length, 0f), new Vector3(-top, length, 0f)
		};
		mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
	}

	#endregion

	#region flowers

	/// <summary>
	/// A tip with a branch of its tree above it is in shade and collects as in shadow; the shade is
	/// looked at once every SHADE_CHECK_FRAMES frames, on the branch's own turn.
	/// </summary>
	void CollectEnergy(float dt) {
		if (GameState.Instance.IsFirstLevel()) {
			tree.AddEnergyFirstLevel(TIP_ENERGY * dt, isMiniBranch);
			return;
		}
		if (IsRoundRobinTurn(-1, SHADE_CHECK_FRAMES)) {
			Vector2 end = GetEndPos(), hit = Vector2.zero;
			inShadow = false;
			foreach (TreeBranch branch in tree.branches.Values) {
				if (branch != this && branch.IntersectsLine(end + Vector2.up * 0.01f, end + Vector2.up * SHADE_HEIGHT, ref hit)) {
					inShadow = true;
					break;
				}
			}
		}
		tree.AddEnergy(TIP_ENERGY * dt, inShadow);
	}

	/// <summary>
	/// A long enough tip from the tree's first flowering depth onward grows one flower from the
	/// tree's fruit reserve or its energy, once it has split or the branch cap keeps it from
	/// splitting; a mini-branch flowers by miniBranchFruitChance.
	/// </summary>
	void TryFlower() {
		FruitParms fruitParms = tree.parms.fruitParms;
		if (!tree.IsFruitTree() || fruitParms == null || (!hasSplit && tree.CanBranch()) || myFruit.Count > 0 || noFruit || !CanStillSpawnFruit(false)) {
			return;
		}
		if (depth < fruitParms.minFruitDepth || length < fruitParms.minLengthToSpawnFruit) {
			return;
		}

		bool fromReserve = tree.FruitReserveRemove(1);
		if (!fromReserve) {
			if (!tree.HasEnergy(FRUIT_ENERGY)) {
				return;
			}
			tree.UseEnergy(FRUIT_ENERGY);
		}

		Fruit fruit = fruitParms.fruitPrefab.Spawn(GetEndPos(), Quaternion.identity);
		myFruit.Add(fruit);
		fruit.Setup(this, length, false, fromReserve);

		if (fromReserve) {
			// a flower lost to pruning sends its worth to the new one
			foreach (Fruit lost in GameState.Instance.fruit.ToArray()) {
				if (lost.RedistEffect(fruit, 1f)) {
					break;
				}
			}
		}
	}

	/// <summary>
	/// On a level with a secret, before the level is won, a tip that reaches the hidden secret star
	/// grows a secret flower, which reveals the star.
	/// </summary>
	void TrySecretFlower() {
		int level = GameState.Instance.levelIndex;
		if (level < 0 || !GameState.Instance.HasSecret(level) || LevelState.Instance.HasWonLevel() || LevelState.Instance.starsScore == null || !tree.IsFruitTree() || !CanStillSpawnFruit(false)) {
			return;
		}
		Star star = LevelState.Instance.starsScore.GetStar(0, true);
		if (!star.isSecret || star.revealed || Vector2.Distance(GetEndPos(), star.transform.position) > SECRET_STAR_REACH) {
			return;
		}
		Fruit fruit = tree.parms.fruitParms.fruitPrefab.Spawn(GetEndPos(), Quaternion.identity);
		myFruit.Add(fruit);
		fruit.Setup(this, length, false, false, 0f, false, true);
	}

	public bool CanStillSpawnFruit(bool bonusFromGrowth) {
		return !IsDead() && !isStump && !infected && tree != null && !tree.isDecaying;
	}

	/// <summary>
	/// The flowers of this branch and its children that are still waiting to bloom, bonus flowers
	/// aside: Fruit.Lose drops them uncounted, so a prune reserves them here.
	/// </summary>
	public int GetPotentialFruit() {
		int count = 0;
		foreach (Fruit fruit in myFruit) {
			if (fruit.delaying && !fruit.IsBonus()) {
				count++;
			}
		}
		foreach (TreeBranch child in directChildren) {
			count += child.GetPotentialFruit();
		}
		return count;
	}

	public void OnWin() {
		won = true;
	}

	#endregion

	#region pruning and decay

	public bool CanPrune() {
		return !prunedOff && !decaying && tree != null && tree.IsPlanted() && !tree.isDecaying;
	}

	/// <summary>
	/// Cuts the branch where the swipe crossed it: what is past the cut falls with its children and
	/// decays, their flowers fall and go to the tree's reserve by Fruit's rule, and a stump stays.
	/// </summary>
	public void Prune(PlayerSwipe swipe, Vector2 prunePosition, Vector2 pruneVector) {
		tree.FruitReserveAddPotential(this);
		LoseFruit();

		foreach (TreeBranch child in directChildren.ToArray()) {
			child.FallOff(pruneVector);
		}
		directChildren.Clear();
		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.DieAndFallOff();
		}

		length = Mathf.Clamp(Vector2.Distance(GetStartPos(), prunePosition), START_LENGTH, length);
		isStump = true;
		currentlyGrowing = false;
		hasSplit = true;
		BuildMesh();

		ParticleSystem effectPrefab = tree.parms.pruneEffectPrefab;
		if (effectPrefab != null) {
			effectPrefab.Spawn(prunePosition, Quaternion.identity).Play();
		}
		swipe.PlayPruneSound();

		if (!GameState.firstTimePruned) {
			GameGUI.Instance.TutorialPruneEnd(false);
		}
		tree.OnPruned(this);
	}

	void LoseFruit() {
		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.Lose();
		}
		foreach (TreeBranch child in directChildren) {
			child.LoseFruit();
		}
	}

	/// <summary>
	/// Cut off: drops away from the tree and decays with its children; their flowers let go of it at
	/// once and fall on their own, and one still held when the branch is recycled goes with it.
	/// </summary>
	void FallOff(Vector2 pruneVector) {
		MarkPruned();
		transform.parent = null;
		Vector3 fallTo = transform.position + (Vector3)(pruneVector.normalized * 0.5f) + Vector3.down * PRUNE_FALL_DIST;
		LeanTween.move(gameObject, fallTo, 1f).setEase(LeanTweenType.easeInQuad);
		Decay(1f);
	}

	void MarkPruned() {
		prunedOff = true;
		tree.branches.Remove(id);
		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.DieAndFallOff(true);
		}
		foreach (TreeBranch child in directChildren) {
			child.MarkPruned();
		}
	}

	/// <summary>
	/// Shrinks to nothing over time, its flowers falling, then goes back to the pool with its
	/// children.
	/// </summary>
	public void Decay(float time) {
		if (decaying) {
			return;
		}
		decaying = true;
		currentlyGrowing = false;
		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.DieAndFallOff(true);
		}
		StartCoroutine(Decay_Internal(time));
	}

	IEnumerator Decay_Internal(float time) {
		LeanTween.scale(gameObject, Vector3.zero, time).setEase(LeanTweenType.easeInQuad);
		yield return new WaitForSeconds(time);
		if (parent == null || parent.recycled || prunedOff) {
			RecycleMe();
		}
	}

	/// <summary>
	/// Returns the branch, its children and its flowers to their pools.
	/// </summary>
	public void RecycleMe() {
		if (recycled) {
			return;
		}

		foreach (TreeBranch child in directChildren.ToArray()) {
			child.RecycleMe();
		}
		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.RecycleMe();
		}

		if (tree != null && tree.GetTreeBranch(id) == this) {
			tree.branches.Remove(id);
		}
		StopAllCoroutines();
		LeanTween.cancel(gameObject);
		recycled = true;
		this.Recycle();
	}

	#endregion

	#region hazards

	public bool CanInfect() {
		return !infected && !IsDead();
	}

	/// <summary>
	/// The branch turns red and stops growing, its flowers die, the tree's seed is infected and the
	/// infection stinger plays over the ducked music; the infection then spreads to the branches
	/// next to it and finally kills this one.
	/// </summary>
	public void Infect() {
		infected = true;
		infectedTime = 0f;
		currentlyGrowing = false;
		hasSplit = true;
		Util.SetAllVertexColors(meshFilter, INFECTED_COLOR, ref infectedColors);

		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.Lose(true);
			fruit.DieAndFallOff();
		}

		if (tree.parms.infectionEffectPrefab != null) {
			tree.parms.infectionEffectPrefab.Spawn(GetMidPos(), Quaternion.identity).Play();
		}
		if (tree.seed != null) {
			tree.seed.Infect();
		}
		if (Music.Instance != null && Music.Instance.infectStinger != null) {
			Music.Instance.infectStinger.InfectLoopSound();
		}
	}

	void UpdateInfection() {
		infectedTime += Time.deltaTime;
		if (infectedTime >= INFECTION_SPREAD_TIME && !fullyInfected) {
			fullyInfected = true;
			if (parent != null && parent.CanInfect()) {
				parent.Infect();
			}
			foreach (TreeBranch child in directChildren) {
				if (child.CanInfect()) {
					child.Infect();
				}
			}
		}
	}

	public bool IsInGodRay() {
		return godRay != null;
	}

	public bool ShouldCheckInGodRay() {
		return !IsDead() && godRay == null;
	}

	/// <summary>
	/// A tip that enters the light grows a bonus flower there, once.
	/// </summary>
	public void InGodRay(GodRay _godRay) {
		godRay = _godRay;
		FruitParms fruitParms = tree.parms.fruitParms;
		if (!hadGodRayFruit && IsTip() && tree.IsFruitTree() && depth >= fruitParms.minFruitDepth) {
			hadGodRayFruit = true;
			Fruit fruit = fruitParms.fruitPrefab.Spawn(GetEndPos(), Quaternion.identity);
			myFruit.Add(fruit);
			fruit.Setup(this, length, true, false, GODRAY_FRUIT_DELAY);
		}
	}

	public void OutOfGodRay() {
		godRay = null;
	}

	public void HighlightGodray() {
		if (godRay != null) {
			godRay.Highlight();
		}
	}

	public bool CheckForObstacles() {
		return currentlyGrowing && !IsDead();
	}

	public bool ShouldAvoid(Obstacle obstacle) {
		return currentlyGrowing && !isTrunk;
	}

	/// <summary>
	/// Turns the growing branch away from the obstacle, harder with strongRepel.
	/// </summary>
	public void Avoid(Obstacle obstacle, bool strongRepel) {
		Vector2 away = obstacle.GetAvoidVector(GetEndPos());
		float step = strongRepel ? STRONG_AVOID_STEP : AVOID_STEP;
		float turn = Mathf.Clamp(Mathf.DeltaAngle(transform.eulerAngles.z, Util.VectorToAngle(away)), -step, step);
		float limit = strongRepel ? MAX_BENT_ANGLE : tree.GetBranchParms().maxAngleRelativeToParent;
		relativeAngle = Mathf.Clamp(relativeAngle + turn, -limit, limit);
		transform.localRotation = Quaternion.Euler(0f, 0f, relativeAngle);
	}

	/// <summary>
	/// Breaks on contact: the branch stops for good, what grew past it falls and its flowers die.
	/// </summary>
	public void HitObstacle() {
		currentlyGrowing = false;
		hasSplit = true;
		isStump = true;
		foreach (TreeBranch child in directChildren.ToArray()) {
			child.FallOff(Vector2.zero);
		}
		directChildren.Clear();
		foreach (Fruit fruit in myFruit.ToArray()) {
			fruit.Lose(true);
			fruit.DieAndFallOff();
		}

		AudioClip[] clips = tree.GetBranchParms().branchBreakClips;
		if (audio != null && clips != null && clips.Length > 0) {
			audio.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Length)]);
		}
	}

	public bool CanReflect() {
		return currentlyGrowing && !IsDead();
	}

	/// <summary>
	/// Mirrors the growing branch off the obstacle's face.
	/// </summary>
	public void ReflectOnObstacle(Obstacle obstacle) {
		if (reflectionObstacle == obstacle) {
			return;
		}
		reflectionObstacle = obstacle;
		Vector3 reflected = obstacle.GetReflectVector(GetEndPos(), transform.up);
		transform.rotation = Quaternion.Euler(0f, 0f, Util.VectorToAngle(reflected));
		relativeAngle = parent == null ? 0f : Mathf.DeltaAngle(parent.transform.eulerAngles.z, transform.eulerAngles.z);
	}

	public bool IsReflecting() {
		return reflectionObstacle != null;
	}

	public Obstacle GetReflectionObstacle() {
		return reflectionObstacle;
	}

	public void ClearReflectOnObstacle(Obstacle obstacle) {
		if (reflectionObstacle == obstacle) {
			reflectionObstacle = null;
		}
	}

	public bool CanAttract() {
		return currentlyGrowing && !IsDead();
	}

	/// <summary>
	/// Pulls the growing branch toward pos, more the nearer it is (ratio) and the stronger the node;
	/// a saw blade cuts the branch once it comes close.
	/// </summary>
	public void Attract(Vector3 pos, float ratio, bool highlight, float strength, bool isSawBlade, float radius) {
		if (isSawBlade) {
			if (ratio >= SAW_CUT_RATIO) {
				HitObstacle();
			}
			return;
		}

		boosted = highlight;
		float step = ATTRACT_STEP * strength * Mathf.Clamp01(ratio);
		float turn = Mathf.Clamp(Mathf.DeltaAngle(transform.eulerAngles.z, Util.VectorToAngle(pos - GetStartPos())), -step, step);
		relativeAngle = Mathf.Clamp(relativeAngle + turn, -MAX_BENT_ANGLE, MAX_BENT_ANGLE);
		transform.localRotation = Quaternion.Euler(0f, 0f, relativeAngle);
	}

	public bool CanPing() {
		return !IsDead();
	}

	/// <summary>
	/// A ping reaching the branch wakes its tree.
	/// </summary>
	public void Ping(Vector3 pos) {
		tree.Ping();
	}

	public bool HasPollen(Zone targetZone) {
		return myFruit.Count > 0 && tree.pollenCount < Tree.MAX_POLLEN && !IsDead();
	}

	/// <summary>
	/// Sends a grain of pollen from this branch's flower to the zone.
	/// </summary>
	public void ReleasePollen(Zone targetZone) {
		tree.pollenCount++;
		PollenEffect pollen = tree.parms.pollenEffectPrefab.Spawn(GetEndPos(), Quaternion.identity);
		pollen.Setup(this, targetZone);
		StartCoroutine(ReleasePollen_Internal(pollen, targetZone));
	}

	IEnumerator ReleasePollen_Internal(PollenEffect pollen, Zone targetZone) {
		yield return new WaitForSeconds(POLLEN_WAIT);
		pollen.transform.parent = null;
		pollen.Release(targetZone.transform.position, POLLEN_FLIGHT_TIME);
	}

	#endregion
}
