using UnityEngine;
using System;

/// <summary>
/// The level's goal markers: a star for each flower toward the goal.
/// </summary>
public class StarsScore : LittleMissBehaviour {

	const string TREE_ISSUE = "Filled by the tree issue (planting, growth, pruning, flowers).";

	public Star GetStar(int id, bool secret) { throw new NotImplementedException(TREE_ISSUE); }
	public void ToggleMarkers(bool on, float time = 0f) { throw new NotImplementedException(TREE_ISSUE); }
}
