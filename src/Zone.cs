using UnityEngine;
using System.Collections;

/// <summary>
/// A planting surface: the zone's object sits on its surface line, its collider holds the soil
/// below it, and it grows trees along its up direction. A seed is used for each tree planted and
/// given back when that tree is gone.
/// </summary>
public class Zone : LittleMissBehaviour {

	const float POLLEN_REACH = 0.5f;

	public int id;
	public bool isGround = true;
	// the zone grows its own tree, and grows it again whenever pollen wakes it
	public bool autoGrow = false;
	public bool dormant = false;
	public int seeds = 1;
	public int randomSeedOverride = -1;
	public TreeParms treeParmsOverride;
	public Obstacle[] obstaclesForTrunkToIgnore;

	[HideInInspector] public Seed mySeed;
	[HideInInspector] public Vector4 surfaceLine;
	[HideInInspector] public float direction;

	int maxSeeds;
	Color startColor;
	bool pollenAsked;

	void Awake() {
		maxSeeds = seeds;
		direction = transform.eulerAngles.z;

		// the surface runs along the top edge of the soil's box
		float halfWidth = (collider2D as BoxCollider2D).size.x * 0.5f;
		Vector3 start = transform.TransformPoint(new Vector3(-halfWidth, 0, 0));
		Vector3 end = transform.TransformPoint(new Vector3(halfWidth, 0, 0));
		surfaceLine = new Vector4(start.x, start.y, end.x, end.y);

		if (spriteRenderer != null) {
			startColor = spriteRenderer.color;
		}

		LevelState.Instance.zones.Add(this);
	}

	void Start() {
		if (autoGrow && !dormant) {
			AutoPlant();
		}
	}

	/// <summary>
	/// A dormant zone asks a grown, flowering tree (one that has stopped growing: finished, lost or
	/// held by its branch cap) for pollen, and wakes when the pollen reaches it.
	/// </summary>
	void Update() {
		if (!dormant) {
			return;
		}

		if (!pollenAsked) {
			Tree grown = GameState.Instance.trees.Find(t => t != null && t.IsPlanted() && (t.finishedGrowing || !t.currentlyGrowing) && !t.isDecaying && t.currentFruitTotal > 0 && t.GetZone() != this);
			if (grown != null) {
				pollenAsked = true;
				grown.StartCoroutine(grown.ReleasePollen(this));
			}
		}

		foreach (PollenEffect pollen in FindObjectsOfType<PollenEffect>()) {
			if (pollen.myZone == this && Vector2.Distance(pollen.transform.position, transform.position) < POLLEN_REACH) {
				dormant = false;
				pollenAsked = false;
				Toggle(true, true);
				if (autoGrow) {
					AutoPlant();
				}
				break;
			}
		}
	}

	void AutoPlant() {
		Vector3 middle = new Vector3((surfaceLine.x + surfaceLine.z) * 0.5f, (surfaceLine.y + surfaceLine.w) * 0.5f, 0f);
		Seed seed = GameState.Instance.player.seedPrefab.Spawn(middle, Quaternion.identity);
		seed.Setup(middle, this, null, true);
	}

	void OnDestroy() {
		if (LevelState.Instance != null) {
			LevelState.Instance.zones.Remove(this);
		}
	}

	/// <summary>
	/// A touch in the soil of an awake zone starts a seed.
	/// </summary>
	public bool CanPlant(Vector2 pos) {
		return !dormant && gameObject.activeInHierarchy && collider2D.OverlapPoint(pos);
	}

	public bool AvailableSeeds() {
		return seeds > 0;
	}

	public void IncrementSeeds() {
		seeds = Mathf.Min(seeds + 1, maxSeeds);
	}

	/// <summary>
	/// May go below zero while the older tree that gives its seed back is still decaying.
	/// </summary>
	public void Plant(Tree tree) {
		seeds--;
	}

	/// <summary>
	/// The finger has broken through once it is above the surface line.
	/// </summary>
	public bool CheckBrokeThroughSurface(Vector3 fingerPos) {
		Vector2 start = new Vector2(surfaceLine.x, surfaceLine.y);
		return Vector2.Dot((Vector2)fingerPos - start, transform.up) > 0;
	}

	/// <summary>
	/// Puts the zone to sleep: it takes no seed until pollen wakes it.
	/// </summary>
	public void MakeDormant(float time) {
		dormant = true;
		Toggle(false, true, time);
	}

	/// <summary>
	/// Shows or hides the zone, fading over fadeTime when fade is set (half a second by default).
	/// </summary>
	public void Toggle(bool value, bool fade = false, float fadeTime = -1f) {
		if (spriteRenderer == null) {
			return;
		}

		Color target = value && !dormant ? startColor : Util.SetAlpha(startColor, 0f);
		if (fade) {
			GameState.Instance.ColorTo(spriteRenderer.gameObject, target, fadeTime > 0f ? fadeTime : 0.5f);
		} else {
			GameState.Instance.StopColorLerp(spriteRenderer.gameObject);
			spriteRenderer.color = target;
		}
	}
}
