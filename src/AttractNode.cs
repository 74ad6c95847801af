/*
 * Pulls tree branches toward this draggable node, or pushes them away, and fades a looping hum in
 * while it is dragged. Start registers the node with GameState, sizes its sprites from the two
 * radii and caches the values that Update, SetRadiusRatio and the drag handlers read later. Each
 * frame Update scans every tree's branches, and any branch within radius gets a pull ratio through
 * TreeBranch.Attract. Reset and its coroutine return an off-screen node to where it started,
 * fading it out and back in.
 */
using UnityEngine;
using System.Collections;

[SelectionBase]
public class AttractNode : DragNode {

	 const int BRANCH_LIST_COUNT = 100;

	 /// <summary>
	 /// Drives only the body's scale in Start; the pull range is radius.
	 /// </summary>
	 [Range(0.1f, 10f)] public float innerRadius = 1f;
	 [Range(0.1f, 10f)] public float radius = 2.5f;
	 [Range(0.01f, 10f)] public float strength = 1f;

	 public SpriteRenderer radiusSprite;
	 public SpriteRenderer glowSprite;
	 public SpriteRenderer auraSprite;

	 public bool repel;
	 public bool highlight = true;

	 public SpriteRenderer dragIcon;

	 public bool dontScale;
	 public bool isSawBlade;

	 /// <summary>
	 /// Cached square of radius for the distance test in Update; SetRadiusRatio keeps it in step.
	 /// </summary>
	 private float radiusSqr;

	 /// <summary>
	 /// Radius as set when Start ran; SetRadiusRatio scales from this so repeated calls don't
	 /// compound.
	 /// </summary>
	 private float defaultRadius;

	 private bool isActive = true;

	 private float defaultGlowScale;
	 
	 private float defaultVolume;

	protected override void Start() {
		base.Start();

		if (isDraggable) {
			nubStartColor = nubs[0].color;
		}

		GameState.Instance.attractNodes.Add(this);

		if (!dontScale) {
			// With innerRadius 1 the body scale is 0.2; the radius sprite is a child, so dividing
			// by that scale cancels it: radius 2.5 gives local scale 2.5*8*0.05/0.2 = 5, a world
			// scale of 1.
			transform.localScale = Vector3.one * innerRadius * 2f * 0.1f;
			radiusSprite.transform.localScale = Vector3.one * radius * 8f * (0.05f / transform.localScale.x);
		}

		startPos = transform.position;

		player = GameState.Instance.player;

		defaultRadius = radius;
		radiusSqr = radius * radius;

		if (!isSawBlade) {
			// The clip starts silent, and Update raises the volume only while dragging.
			defaultVolume = audio.volume;

			audio.volume = 0f;
			// Seeding first makes the ±2.5% pitch jitter repeatable when the level sets a seed
			// override.
			Util.SetRandomSeed(LevelState.Instance.randomSeedOverride);
			audio.pitch = Random.Range(0.975f, 1.025f);
			audio.Play();
		}

		if (radiusSprite != null) {
			radiusSprite.enabled = false;
		}

		if (glowSprite != null) {
			defaultGlowScale = glowSprite.transform.localScale.x;
		}

		if (PruneUtil.IsLevel("Attract00")) {
			Toggle(false);
		}
	}

	/// <summary>
	/// Same-state calls return at once, so the fades below run only on a real change; activation
	/// shows the nubs fading in from clear over 2s, and deactivation hides them and shrinks the
	/// glow to 85%.
	/// </summary>
	private void Toggle(bool value) {
		if (value == isActive) {
			return;
		}

		isActive = value;

		if (isActive) {
			isDraggable = canDrag = true;

			foreach (SpriteRenderer sprite in nubs) {
				sprite.gameObject.SetActive(true);

				GameState.Instance.ColorFrom(sprite.gameObject, sprite.color.SetAlpha(0f), 2f);
			}

			LeanTween.scale(glowSprite.gameObject, Vector3.one * defaultGlowScale, 2f);
		} else {
			isDraggable = canDrag = false;

			foreach (SpriteRenderer sprite in nubs) {
				sprite.gameObject.SetActive(false);
			}

			glowSprite.transform.localScale = Vector3.one * defaultGlowScale * 0.85f;
		}
	}

	public void SetRadiusRatio(float ratio) {
		// Example: default 2.5 and ratio 0.5 give radius 1.25 and radiusSqr 1.5625.
		radius = defaultRadius * ratio;
		radiusSqr = radius * radius;
	}

	 private void Update() {
		 // A dragged node pulls a third harder.
		 float weightMultiplier = isDragging ? 1.33f : 1f;

		 // attract branches to this node
		  for (int i = 0; i < GameState.Instance.trees.Count; i++) {
			  Tree tree = GameState.Instance.trees[i];

			  for (int j = 0; j < tree.GetTreeBranches().Length; j++) {
				  TreeBranch branch = tree.GetTreeBranches()[j];

				// The branch array is read as filled up to its first null entry.
				if (branch == null) break;

				// don't bother attracting decaying branches
				if (tree.isDecaying) continue;

			    if (!branch.IsRoundRobinTurn(-1, -1)) continue;

			    if (!branch.CanAttract()) continue;

				   // A result of -1 means the branch is out of range.
				   float innerDist = PruneUtil.IsBetween(collider2D, branch, 0f, radiusSqr);
				   if (innerDist != -1.0f) {
					   // A node that starts inactive wakes the first time a branch comes in range.
					   if (!isActive) {
						   Toggle(true);
					   }

					   // IsBetween gives the plain distance, so the ratio runs from 1 at the node to 0 at
					   // the radius.
					   float ratio = 1.0f - innerDist/radius;
					   branch.Attract(transform.position, ratio, highlight, strength*weightMultiplier, isSawBlade, radius);
				   }
			  }
		  }

		  if (!isSawBlade) {
			   // Eases toward the drag volume over about 0.1s while dragging and toward silence
			   // over 0.15s otherwise.
			   float smoothDampVelocity = 0f;
			   if (isDragging) {
				   audio.volume = Mathf.SmoothDamp(audio.volume, defaultVolume, ref smoothDampVelocity, .1f);
			   } else {
				   audio.volume = Mathf.SmoothDamp(audio.volume, 0f, ref smoothDampVelocity, .15f);
			   }
		   }
	  }

	public override void Reset() {
		bool isOutOfScreen = false;
		Vector3 point = Camera.main.WorldToViewportPoint(transform.position);

		float hInset = 0f;
		float vInset = 0f;

		// Both insets are zero, so only a centre point outside the 0..1 viewport range triggers
		// the reset.
		if (point.x < hInset || point.x > (1f - hInset) || point.y < vInset || point.y > (1f - vInset)) {
			isOutOfScreen = true;
		}

		if (isOutOfScreen) {
			StartCoroutine(Reset_Internal());
		}
	}

	private IEnumerator Reset_Internal() {
		// precaution against a bug where this node is destroyed while this coroutine is running
		if (GameState.Instance == null || gameObject == null || spriteRenderer == null || glowSprite == null || auraSprite == null || nubs == null || nubs[0] == null) {
			yield break;
		}

		// Alphas are read before fading out so the fade back in can restore them; every nub
		// returns to the first nub's alpha.
		float defaultSpriteAlpha = spriteRenderer.color.a;
		float defaultGlowAlpha = glowSprite.color.a;
		float defaultAuraAlpha = auraSprite.color.a;
		float defaultNubAlpha = nubs[0].color.a;

		// If the glow is visible the parts fade out over a second; otherwise they are cleared at
		// once, since no one would see a fade.
		if (glowSprite.isVisible) {
			float fadeOutTime = 1f;

			GameState.Instance.ColorTo(gameObject, spriteRenderer.color.SetAlpha(0f), fadeOutTime);
			GameState.Instance.ColorTo(glowSprite.gameObject, glowSprite.color.SetAlpha(0f), fadeOutTime);
			GameState.Instance.ColorTo(auraSprite.gameObject, auraSprite.color.SetAlpha(0f), fadeOutTime);

			if (helperSprite != null) {
				GameState.Instance.ColorTo(helperSprite.gameObject, helperSprite.color.SetAlpha(0f), fadeOutTime);
			}

			foreach (SpriteRenderer nub in nubs) {
				if (nub != null) {
					GameState.Instance.ColorTo(nub.gameObject, nub.color.SetAlpha(0f), fadeOutTime);
				}
			}

			yield return new WaitForSeconds(fadeOutTime);
		} else {
			spriteRenderer.color = spriteRenderer.color.SetAlpha(0f);
			glowSprite.color = glowSprite.color.SetAlpha(0f);
			auraSprite.color = auraSprite.color.SetAlpha(0f);

			if (helperSprite != null) {
				helperSprite.color = helperSprite.color.SetAlpha(0f);
			}

			foreach (SpriteRenderer nub in nubs) {
				if (nub != null) {
					nub.color = nub.color.SetAlpha(0f);
				}
			}
		}

		// The node moves only once it is invisible.
		transform.position = startPos;

		// precaution against a bug where this node is destroyed while this coroutine is running
		if (GameState.Instance == null || gameObject == null || spriteRenderer == null || glowSprite == null || auraSprite == null || nubs == null || nubs[0] == null) {
			yield break;
		}

		float fadeInTime = 1.5f;

		GameState.Instance.ColorTo(gameObject, spriteRenderer.color.SetAlpha(defaultSpriteAlpha), fadeInTime);
		GameState.Instance.ColorTo(glowSprite.gameObject, glowSprite.color.SetAlpha(defaultGlowAlpha), fadeInTime);
		GameState.Instance.ColorTo(auraSprite.gameObject, auraSprite.color.SetAlpha(defaultAuraAlpha), fadeInTime);

		foreach (SpriteRenderer nub in nubs) {
			if (nub != null) {
				GameState.Instance.ColorTo(nub.gameObject, nub.color.SetAlpha(defaultNubAlpha), fadeInTime);
			}
		}
	}

	public override void StartDrag() {
		base.StartDrag();

		// The glow shrinks to 87.5% while held and regrows in StopDrag.
		LeanTween.scale(glowSprite.gameObject, Vector3.one * 0.875f * defaultGlowScale, 0.15f);

		// The random volume becomes the target Update eases toward while dragging.
		audio.volume = defaultVolume = UnityEngine.Random.Range(0.2f, 0.4f);
	}

	public override void StopDrag() {
		base.StopDrag();

		LeanTween.scale(glowSprite.gameObject, Vector3.one * defaultGlowScale, 0.3f);
	}
}
