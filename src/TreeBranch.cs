using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One branch of a tree, the component of the tree's branch prefab: it grows, splits into
/// children, flowers, can be pruned and decays.
/// </summary>
public class TreeBranch : LittleMissBehaviour {

	const string TREE_ISSUE = "Filled by the tree issue (planting, growth, pruning, flowers).";
	const string HAZARDS_ISSUE = "Filled by the hazards issue (bad nodes, obstacles, god rays, attraction, pings, pollen).";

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

	public void Setup(bool _isTrunk, Tree _tree, int _depth, TreeBranch _parent, float _angle, bool _isMiniBranch, bool _canSplit, float _delay, bool _isContinuation) { throw new NotImplementedException(TREE_ISSUE); }

	// growth
	public void ManualGrow() { throw new NotImplementedException(TREE_ISSUE); }
	public void Swipe(Vector2 swipePower, float swipeTime) { throw new NotImplementedException(TREE_ISSUE); }
	public void Stop() { throw new NotImplementedException(TREE_ISSUE); }
	public bool CanGrow() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsDead() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsRoundRobinTurn(int index = -1, int size = -1) { throw new NotImplementedException(TREE_ISSUE); }

	// geometry
	public Vector3 GetStartPos() { throw new NotImplementedException(TREE_ISSUE); }
	public Vector3 GetEndPos(bool reflect = false) { throw new NotImplementedException(TREE_ISSUE); }
	public Vector3 GetMidPos(bool reflect = false) { throw new NotImplementedException(TREE_ISSUE); }
	public bool IntersectsLine(Vector2 start, Vector2 end, ref Vector2 intersection) { throw new NotImplementedException(TREE_ISSUE); }
	public float GetArea() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsRight() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsSolo() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsStump() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsCleanShaven() { throw new NotImplementedException(TREE_ISSUE); }
	public bool IsOnMinibranch() { throw new NotImplementedException(TREE_ISSUE); }

	// pruning, flowers, win and decay
	public bool CanPrune() { throw new NotImplementedException(TREE_ISSUE); }
	public void Prune(PlayerSwipe swipe, Vector2 prunePosition, Vector2 pruneVector) { throw new NotImplementedException(TREE_ISSUE); }
	public int GetPotentialFruit() { throw new NotImplementedException(TREE_ISSUE); }
	public bool CanStillSpawnFruit(bool bonusFromGrowth) { throw new NotImplementedException(TREE_ISSUE); }
	public void OnWin() { throw new NotImplementedException(TREE_ISSUE); }
	public void Decay(float time) { throw new NotImplementedException(TREE_ISSUE); }
	public void RecycleMe() { throw new NotImplementedException(TREE_ISSUE); }

	// hazards
	public bool CanInfect() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void Infect() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool IsInGodRay() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool ShouldCheckInGodRay() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void InGodRay(GodRay godRay) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void OutOfGodRay() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void HighlightGodray() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool CheckForObstacles() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool ShouldAvoid(Obstacle obstacle) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void Avoid(Obstacle obstacle, bool strongRepel) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void HitObstacle() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool CanReflect() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void ReflectOnObstacle(Obstacle obstacle) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool IsReflecting() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public Obstacle GetReflectionObstacle() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void ClearReflectOnObstacle(Obstacle obstacle) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool CanAttract() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void Attract(Vector3 pos, float ratio, bool highlight, float strength, bool isSawBlade, float radius) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool CanPing() { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void Ping(Vector3 pos) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public bool HasPollen(Zone targetZone) { throw new NotImplementedException(HAZARDS_ISSUE); }
	public void ReleasePollen(Zone targetZone) { throw new NotImplementedException(HAZARDS_ISSUE); }
}
