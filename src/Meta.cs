using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A meta level: sets up the level's tree nodes, in the order they were placed, and keeps the
/// meta ones by id.
/// </summary>
public class Meta : LittleMissBehaviour {

	[HideInInspector] public Dictionary<int, TreeNode> treeNodes = new Dictionary<int, TreeNode>();

	public static Meta Instance { get; private set; }

	void Awake() {
		Instance = this;
	}

	void Start() {
		foreach (TreeNode node in FindObjectsOfType<TreeNode>()) {
			node.Setup();
		}
	}
}
