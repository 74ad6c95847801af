/*
 * Runs a pooled seed that the player drags to plant a tree. Setup either spawns the tree at once
 * for auto-growing seeds or begins a drag. The drag moves the seed until its tree breaks through
 * the surface; StopDrag then plants the tree or cancels it and shrinks the seed back into the
 * pool. Shrinking and graying are timed with coroutines and tweens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Seed : LittleMissBehaviour
{
	private const float YPOS = -2.7f;

	public SpriteRenderer sprite;

	[HideInInspector]
	public Player player;

	private Zone myZone;

	[HideInInspector]
	public Tree myTree;

	[HideInInspector]
	public bool isDragging;

	private bool isPlanting;

	private Color spriteStartColor;

	[HideInInspector]
	public Vector3 fingerPos;

	private Vector3 defaultScale;

	private TreeNode myTreeNode;

    private bool autoGrow;

    private void Awake()
	{
		if (GameState.Instance.IsFirstLevel())
		{
			// This runs before defaultScale is captured, so every later reset keeps the smaller
			// first-level size.
			transform.localScale *= 0.75f;
		}
		this.defaultScale = transform.localScale;
		this.player = GameState.Instance.player;
		this.spriteStartColor = this.sprite.color;
	}

	/// <summary>
	/// Awake runs once, but a pooled seed is re-enabled on each reuse, so per-use state is reset
	/// here and the sprite stays hidden until Setup shows it.
	/// </summary>
	private void OnEnable()
	{
		transform.localScale = this.defaultScale;
		this.sprite.color = this.spriteStartColor;
		this.isPlanting = false;
		this.ToggleVisible(false);
        this.autoGrow = false;
	}

	public void Setup(Vector3 pos, Zone zone = null, TreeNode treeNode = null, bool _autoGrow = false)
	{
		this.myZone = zone;
		if (this.myZone != null)
		{
			this.myZone.mySeed = this;
		}
		this.myTreeNode = treeNode;
		this.autoGrow = _autoGrow;
		if(this.autoGrow) {
			this.fingerPos = pos;
			this.SetupTree();
			this.ToggleVisible(true);
		} else {
			this.StartDrag(pos);
		}
	}

	private void SetupTree()
	{
		this.myTree = this.player.treePrefab.Spawn();
		this.myTree.Setup(this, null, this.autoGrow);
		if (this.myTreeNode != null)
		{
			this.myTreeNode.AddTree(this.myTree);
		}
	}

	public Zone GetZone()
	{
		return this.myZone;
	}

	public TreeNode GetTreeNode()
	{
		return this.myTreeNode;
	}

	public void DecayTree()
	{
		// The else branch also runs when the seed has no zone. Red trees and this seed's own tree
		// are spared.
		if (this.myZone != null && !this.myZone.AvailableSeeds())
		{
			foreach (Tree tree in GameState.Instance.trees)
			{
				if (!tree.parms.isRed)
				{
					if (tree != this.myTree && tree.GetZone() == this.myZone)
					{
						tree.Decay(1.5f);
					}
				}
			}
		}
		else
		{
			if (this.myTreeNode != null && !this.myTreeNode.AvailableSeeds())
			{
				this.myTreeNode.DecayOldestTree();
			}
		}
	}

	public void SetPos(Vector3 pos)
	{
		this.fingerPos = pos;
		// Once the tree has broken the surface, the seed stops moving but fingerPos keeps tracking
		// the finger. myTree must already exist.
		if (!this.myTree.brokeThroughSurface)
		{
			this.transform.position = pos;
		}
	}

	public void StartDrag(Vector3 pos)
	{
		// Without this guard, a second call would spawn a second tree.
		if (this.isDragging || this.isPlanting)
		{
			return;
		}
		this.SetupTree();

        // Pops in from zero to defaultScale over 0.3 seconds.
        this.transform.localScale = Vector3.zero;
		LeanTween.scale(this.gameObject, this.defaultScale, 0.3f);
		this.SetPos(pos);
        this.transform.eulerAngles = Vector3.zero;

		this.isDragging = true;
		this.myTree.StartPlacement();
		this.ToggleVisible(true);
	}

	public void OnDrag(Vector3 pos)
	{
		this.SetPos(pos);
	}

	public void StopDrag()
	{
		this.isDragging = false;
		if (this.myTree.brokeThroughSurface)
		{
			this.myTree.Planted();
			// Without roots parameters, the seed shrinks and is hidden but not recycled.
			if (this.myTree.parms.rootsParms == null)
			{
				this.ShrinkSeed(0.4f, false);
			}
		}
		else
		{
			this.ShrinkSeed(0.3f, true);
			this.myTree.CancelPlacement();
		}
		this.player.seed = null;
	}

	public void ShrinkSeed(float time = 0.3f, bool recycle = true)
	{
		StartCoroutine(this.ShrinkSeed_Internal(time, recycle));
	}

	private IEnumerator ShrinkSeed_Internal(float time = 0.3f, bool recycle = true)
	{
		LeanTween.scale(this.gameObject, Vector3.zero, time);
		yield return new WaitForSeconds(time);
		if (recycle)
		{
			this.RecycleMe();
		}
		else
		{
			this.ToggleVisible(false);
		}
		yield break;
	}

	private void RecycleMe()
	{
		// Stops pending shrink or decay coroutines and color lerps, so a recycled instance does
		// not keep animating.
		StopAllCoroutines();
		GameState.Instance.StopColorLerp(this.sprite.gameObject);
		this.Recycle<Seed>();
	}

	public void Decay(float time)
	{
		StartCoroutine(this.Decay_Internal(time));
	}

	private IEnumerator Decay_Internal(float time)
	{
		// For example, time 3 grays over 1 second, then shrinks over 0.75 seconds and recycles.
		GameState.Instance.ColorTo(this.sprite.gameObject, Color.gray, time / 3f);
		yield return new WaitForSeconds(time / 3f);
		this.ShrinkSeed(time / 4f, true);
		yield break;
	}

	public void ToggleVisible(bool value)
	{
		this.sprite.enabled = value;
	}

	public void Infect()
	{
		Color newColor = new Color(0.8f, 0f, 0f);
		GameState.Instance.ColorTo(this.sprite.gameObject, newColor, 1f);
	}
}
