using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A planting surface: the player drags a seed from it past its surface line to plant a tree.
/// </summary>
public class Zone : LittleMissBehaviour {

	const string TREE_ISSUE = "Filled by the tree issue (planting, growth, pruning, flowers).";

	public int id;
	public bool isGround = true;
	public int randomSeedOverride = -1;
	public TreeParms treeParmsOverride;
	public Obstacle[] obstaclesForTrunkToIgnore;

	[HideInInspector] public Seed mySeed;
	[HideInInspector] public Vector4 surfaceLine;
	[HideInInspector] public float direction;

	public bool CanPlant(Vector2 pos) { throw new NotImplementedException(TREE_ISSUE); }
	public bool AvailableSeeds() { throw new NotImplementedException(TREE_ISSUE); }
	public void IncrementSeeds() { throw new NotImplementedException(TREE_ISSUE); }
	public void Plant(Tree tree) { throw new NotImplementedException(TREE_ISSUE); }
	public bool CheckBrokeThroughSurface(Vector3 fingerPos) { throw new NotImplementedException(TREE_ISSUE); }
	public void MakeDormant(float time) { throw new NotImplementedException("Filled by the hazards issue (pollen wakes dormant zones)."); }
	public void Toggle(bool value, bool fade = false, float fadeTime = -1f) { throw new NotImplementedException(TREE_ISSUE); }
}
