/*
 * Manages a circular planting spot the player can drag. Setup registers it in GameState.treeNodes,
 * picks its tree parameters, seed count and growth rate, and shows it dimmed unless it is the
 * initial home. On its round robin frames Update looks for any branch of any tree within the
 * node's radius plus 0.5; the first hit marks the node discovered, restores its colours and
 * flashes it after a delay. Up to four planted trees are kept packed in order, oldest first. Setup
 * has to run before Update, since it creates the tree array and the discovery distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TreeNode : DragNode
{
    public SpriteRenderer circleSprite;
    public SpriteRenderer insideCircleSprite;
    public SpriteRenderer noiseSprite;
    public int seeds = 1;
    public TreeParms treeParms;
    public TreeParms[] treeParmsRandom;
    public float[] treeParmsRandomWeight;
    public bool meta;
    public bool initialHome;
    public Color undiscoveredColor;
    public Color undiscoveredInsideColor;
    [Range(0, 360)]
    public float tutorialPlantAngle = 0f;
    public TextMesh textMesh;

    [HideInInspector]
    public float radius = 1f;
    [HideInInspector]
    public bool discovered;
    [HideInInspector]
    public bool plantedTree;
	/// <summary>
	/// Setup replaces this with a random factor on every call.
	/// </summary>
	public float growthRateFactorOverride = -1f;

    /// <summary>
    /// SetRadius re-runs this obstacle's Setup after rescaling, and depth 0 and 1 branches of trees
    /// planted here ignore it.
    /// </summary>
    public Obstacle obstacle;

    private const int MAX_TREES = 4;
    private const int MAX_ROUND_ROBIN_SIZE = 8;
    private const float DISCOVERY_DISTANCE = 0.5f;
	/// <summary>
	/// Shared by all nodes and set to min(count, 8) on each Setup; starting at 1 keeps the modulo
	/// in IsRoundRobinTurn defined before any Setup.
	/// </summary>
	private static int roundRobinSize = 1;

    /// <summary>
    /// At most four trees, packed from index 0 in planting order, so index 0 is the oldest.
    /// </summary>
    private Tree[] myTrees;
    private Color defaultColor;
    private Color defaultInsideColor;

    private CircleCollider2D circleCol;
    private int id;
    private int roundRobinID;
    private int branchesRoundRobinIndex;
    private float discoveryDistance;
    private float discoveryDistanceSquared;

    public void Setup(float radiusOverride = -1f, bool? initialHomeOverride = null)
    {
        // Remembered for Reset, which moves the node back here.
        startPos = transform.position;

        defaultColor = circleSprite.color;
        defaultInsideColor = insideCircleSprite.color;

        // SetRadius may rescale the transform, so the discovery distance below is derived
        // afterwards from the final radius.
        SetRadius(radiusOverride);

        if (initialHomeOverride != null)
        {
            initialHome = initialHomeOverride.Value;
        }

        // The id is the count before adding: the third node gets id 2, round robin ID 2, and a
        // size of 3 once added.
        id = GameState.Instance.treeNodes.Count;
        roundRobinID = id % MAX_ROUND_ROBIN_SIZE;
        GameState.Instance.treeNodes.Add(this);

        if (meta)
        {
            Meta.Instance.treeNodes[id] = this;
        }

		roundRobinSize = Mathf.Min(GameState.Instance.treeNodes.Count, MAX_ROUND_ROBIN_SIZE);

        myTrees = new Tree[MAX_TREES];

        // Reseeds with the id before the weighted pick; the returned index is used on
        // treeParmsRandom, so treeParmsRandomWeight has to line up with it.
        if (treeParmsRandom.Length > 0)
        {
            Util.SetRandomSeed(id);
            int i = Util.WeightedRandom(treeParmsRandomWeight);
            treeParms = treeParmsRandom[i];
        }

        // Integer Random.Range excludes its maximum, so a node gets 1 to 4 seeds, replacing any
        // inspector value.
        seeds = Random.Range(1, 5);
        textMesh.text = "" + seeds;

        if (initialHome)
        {
            discovered = true;
        } else {
            circleSprite.color = undiscoveredColor;
            insideCircleSprite.color = undiscoveredInsideColor;
            noiseSprite.enabled = false;
        }

        
        // For a radius of 2 a branch counts within 2.5; the squared value is what
        // PruneUtil.IsInside takes below.
        discoveryDistance = radius + DISCOVERY_DISTANCE;
        discoveryDistanceSquared = discoveryDistance * discoveryDistance;

       

		// Each test draws a fresh Random.value, so the bands come out at about 20%, 36%, 37% and
		// 7% rather than the thresholds' face values.
		if (Random.value < 0.2f)
		{
			growthRateFactorOverride = Random.Range(0.001f, 0.002f);
		}
		else if (Random.value < 0.45f)
		{
			growthRateFactorOverride = Random.Range(0.01f, 0.25f);
		} else if (Random.value < 0.85f)
		{
			growthRateFactorOverride = Random.Range(0.5f, 1.25f);
		}
		else
		{
			growthRateFactorOverride = Random.Range(1.5f, 50f);
		}
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        foreach (Tree tree in myTrees)
        {
            if (tree != null)
            {
                tree.dontResetOnEnable = true;
                tree.roots.dontResetOnEnable = true;
            }
        }
        gameObject.SetActive(false);
    }

    public override void Reset()
    {
        transform.position = startPos;
    }

    public void AddTree(Tree tree)
    {
        // Fills the first empty slot; when all four are taken the tree is not kept, yet
        // plantedTree is still set.
        for (int i = 0; i < myTrees.Length; i++)
        {
            if (myTrees[i] == null)
            {
                myTrees[i] = tree;
                break;
            }
        }

        plantedTree = true;
    }

    public void RemoveTree(Tree tree) 
    {
        int skipIndex = -1;
        // Clears the matching slot and shifts every later entry down one, keeping the array packed
        // and ordered: removing B from [A, B, C, empty] leaves [A, C, empty, empty]. An absent
        // tree changes nothing.
        for (int i = 0; i < myTrees.Length; i++)
        {
            if (myTrees[i] == tree)
            {
                skipIndex = i;
                myTrees[i] = null;
            } else if (skipIndex >= 0) {
                myTrees[i - 1] = myTrees[i];
                myTrees[i] = null;
            }
        }
    }

    public void DecayOldestTree()
    {
        // Index 0 is the oldest because AddTree appends and RemoveTree keeps order.
        Tree oldestTree = myTrees[0];
        oldestTree.Decay(1.5f);
    }

    private void SetRadius(float radiusOverride = -1f)
    {
        // An override sets the scale to a quarter of the radius, the inverse of radius = scale.x *
        // 4 below: radius 2 gives scale 0.5. The obstacle is set up again because its circle
        // radius depends on that scale.
        if (radiusOverride > 0f)
        {
            radius = radiusOverride;
            transform.localScale = Vector3.one * radius * 0.25f;
            obstacle.Setup();
        } else {
            radius = transform.localScale.x * 4f;
        }
    }

    public bool AvailableSeeds()
    {
        return seeds > 0;
    }

    public void IncrementSeeds()
    {
        seeds++;
    }

    public void DecrementSeeds()
    {
        seeds--;
    }

    public void ResetTreeNode()
    {
        // Stops any running discovery or flash coroutine, and its colour lerp, so neither can
        // overwrite the color set by the reset.
        StopAllCoroutines();
        StopColor();
        StartCoroutine(Reset_Internal());
    }

    /// <summary>
    /// StartCoroutine runs this body up to its yield break at once, so drag state and colour are
    /// restored within the ResetTreeNode call.
    /// </summary>
    private IEnumerator Reset_Internal()
    {
        ToggleDrag(isDraggable);
        circleSprite.color = defaultColor;
        yield break;
    }

    private void OnDestroy()
    {
        Util.RemoveSwapLast(GameState.Instance.treeNodes, this);
    }

    /// <summary>
    /// Planting needs both discovery and a position inside the node's collider.
    /// </summary>
    public bool CanPlant(Vector2 pos)
    {
        if (!discovered)
        {
            return false;
        }

        if (!PruneUtil.IsInside(collider2D, pos))
        {
            return false;
        }

        return true;
    }

    public bool IsRoundRobinTurn()
    {
        return Time.frameCount % roundRobinSize == roundRobinID % roundRobinSize;
    }

    void Update()
    {
        if (!IsRoundRobinTurn())
        {
            return;
        }

        UpdateDiscovery();
    }

    private void UpdateDiscovery()
    {
        if (discovered)
        {
            return;
        }

        // Unlike obstacles, discovery also scans decaying trees, one slice of branches per turn
        // via branchesRoundRobinIndex.
        for (int i = 0; i < GameState.Instance.trees.Count; i++)
        {
            Tree tree = GameState.Instance.trees[i];
            for (int j = 0; j < tree.GetTreeBranches().Length; j++)
            {
                TreeBranch treeBranch = tree.GetTreeBranches()[j];
                if (treeBranch == null) { break; }
                if (!treeBranch.IsRoundRobinTurn(branchesRoundRobinIndex)) { continue; }

                if (PruneUtil.IsInside(collider2D, treeBranch, discoveryDistanceSquared))
                { 
                    // Returns at the first branch in range, so the index advances only when none
                    // was found; a discovered node skips the scan from then on.
                    Discover();
                    return;
                }
            }
        }
        branchesRoundRobinIndex++;
    }

    private void Discover()
    {
        discovered = true;

        circleSprite.color = defaultColor;
        insideCircleSprite.color = defaultInsideColor;
        noiseSprite.enabled = true;

        StartCoroutine(Discover_Internal());
    }

    private IEnumerator Discover_Internal()
    {
        // The highlight starts 2.5 seconds after discovery; the last wait only prolongs the
        // coroutine.
        yield return new WaitForSeconds(2.5f);
        StartCoroutine(Highlight());
        yield return new WaitForSeconds(1f);
    }

    private IEnumerator Highlight(float delay = 0f)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Dims both circles to grey over 0.25 seconds, waits that long, then fades them back to
        // their defaults over 0.5 seconds.
        GameState.Instance.ColorTo(circleSprite.gameObject, new Color(0.3f, 0.3f, 0.3f), 0.25f);
        GameState.Instance.ColorTo(insideCircleSprite.gameObject, new Color(0.3f, 0.3f, 0.3f), 0.25f);
        yield return new WaitForSeconds(0.25f);
        GameState.Instance.ColorTo(circleSprite.gameObject, defaultColor, 0.5f);
        GameState.Instance.ColorTo(insideCircleSprite.gameObject, defaultInsideColor, 0.5f);
    }

    private void StopColor()
    {
        GameState.Instance.StopColorLerp(circleSprite.gameObject);
        GameState.Instance.StopColorLerp(noiseSprite.gameObject);
    }
}
