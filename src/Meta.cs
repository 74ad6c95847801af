using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A meta level: keeps its tree nodes by id.
/// </summary>
public class Meta : LittleMissBehaviour {

	[HideInInspector] public Dictionary<int, TreeNode> treeNodes = new Dictionary<int, TreeNode>();

	public static Meta Instance { get; private set; }

	void Awake() {
		throw new NotImplementedException("Filled by the hazards issue (meta levels).");
	}
}
