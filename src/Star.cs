using UnityEngine;
using System;

/// <summary>
/// One goal marker; the petals of won flowers fly to it.
/// </summary>
public class Star : LittleMissBehaviour {

	const string TREE_ISSUE = "Filled by the tree issue (planting, growth, pruning, flowers).";

	public void Reveal() { throw new NotImplementedException(TREE_ISSUE); }
	public void FeedPetal() { throw new NotImplementedException(TREE_ISSUE); }
}
