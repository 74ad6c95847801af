/*
 * A light ray that marks tree branches as in or out of its light, and briefly brightens when
 * Highlight is called. A static counter gives each ray an id, and rays take turns by frame so that
 * only one in up to five scans branches each frame. An intro ray stays hidden, with its collider
 * off, until FadeIn shows it and fades its sprites and particles in.
 */
using UnityEngine;
using System.Collections;

public class GodRay : Moveable {

	public SpriteRenderer innerSprite;
	public ParticleSystem fx;

	public float introDelay = 4.25f;
	public bool intro;

	private const int MAX_ROUND_ROBIN_SIZE = 5;
	/// <summary>
	/// Count of live rays; Awake increments it and OnDestroy decrements it.
	/// </summary>
	private static int numGodRays = 0;

	private static int roundRobinSize;

	private int id;
	private int roundRobinID;

	private int branchesRoundRobinIndex;

	private float highlightRatio;

	private Color innerDefaultColor, highlightColor, innerHighlightColor;

	private bool fadingIn;

	protected override void Awake() {
		base.Awake();

		id = numGodRays++;
		roundRobinID = id % MAX_ROUND_ROBIN_SIZE;
		roundRobinSize = Mathf.Min(numGodRays, MAX_ROUND_ROBIN_SIZE);

		if (intro) {
			fadingIn = true;

			spriteRenderer.enabled = innerSprite.enabled = false;
			fx.gameObject.SetActive(false);

			collider2D.enabled = false;

			// With intro set and no delay, nothing starts FadeIn here; the ray stays hidden until
			// a caller starts it.
			if (introDelay > 0f) {
				StartCoroutine(FadeIn());
			}
		}

		highlightColor = defaultColor = spriteRenderer.color;
		// Example: a base alpha of 0.4 gives a highlight alpha of 0.62; the inner sprite doubles
		// instead.
		highlightColor.a *= 1.55f;

		innerHighlightColor = innerDefaultColor = innerSprite.color;
		innerHighlightColor.a *= 2f;
	}

	public IEnumerator FadeIn() {
		if (introDelay > 0f) {
			yield return new WaitForSeconds(introDelay);
		}

		collider2D.enabled = true;

		audio.Play();

		spriteRenderer.enabled = innerSprite.enabled = true;
		fx.gameObject.SetActive(true);

		float time = 1.5f;

		GameState.Instance.ColorFrom(gameObject, spriteRenderer.color.SetAlpha(0f), time);
		GameState.Instance.ColorFrom(innerSprite.gameObject, innerSprite.color.SetAlpha(0f), time);

		StartCoroutine(FadeInEffect(time));

		yield return new WaitForSeconds(time);

		fadingIn = false;
	}

	private IEnumerator FadeInEffect(float time) {
		// The particles are read once into a buffer of up to 1000, then rewritten each frame with
		// alpha t/time, rising from 0 to 1.
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];
		int cnt = fx.GetParticles(particles);

		for (float t = 0f; t < time; t += Time.deltaTime) {
			for (int i = 0; i < cnt; i++) {
				particles[i].startColor = new Color(1f, 1f, 1f, t/time);
			}

			fx.SetParticles(particles, cnt);

			yield return null;
		}
	}

	void OnDestroy() {
		numGodRays--;
	}

	public bool IsRoundRobinTurn() {
		return (Time.frameCount % roundRobinSize == roundRobinID % roundRobinSize);
	}

	private void Update() {
		// A renderer that is disabled, as during the intro, doesn't trigger this early return.
		if (spriteRenderer.enabled && !spriteRenderer.isVisible) {
			return;
		}

		if (GameState.Instance.ShouldSleep()) return;

		if (!fadingIn) {
			UpdateHighlight();
		}

		// The highlight fades every frame, but the branch scan runs only on this ray's turn.
		if (!IsRoundRobinTurn()) return;

		UpdateBranchesInGodRay();

		branchesRoundRobinIndex++;
	}

	private void UpdateHighlight() {
		float time = 0.4f;

		if (highlightRatio <= 0f) {
			return;
		}

		// Falls by 1/0.4 per second, so a full highlight fades in 0.4s, about 24 frames at 60fps.
		highlightRatio = Mathf.Max(highlightRatio - Time.deltaTime / time, 0f);

		spriteRenderer.color = Color.Lerp(defaultColor, highlightColor, highlightRatio);
		innerSprite.color = Color.Lerp(innerDefaultColor, innerHighlightColor, highlightRatio);
	}

	private void UpdateBranchesInGodRay() {
		// bathe branches in our light
		for (int i = 0; i < GameState.Instance.trees.Count; i++) {
			Tree tree = GameState.Instance.trees[i];

			if (!tree.IsInFullBounds(collider2D.bounds)) {
				continue;
			}

			for (int j = 0; j < tree.GetTreeBranches().Length; j++) {
				TreeBranch branch = tree.GetTreeBranches()[j];

				if (branch == null) break;

				// they can't hear you if you're decaying
				if (tree.isDecaying) continue;

				// split the work
				if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex, -1)) continue;

				// A branch already lit is only tested for leaving; an unlit branch is tested for
				// entering only when ShouldCheckInGodRay allows it.
				if (branch.IsInGodRay()) {
					if (!PruneUtil.IsInside(collider2D, branch, -1f)) {
						branch.OutOfGodRay();
					}
				} else {
					if (!branch.ShouldCheckInGodRay()) {
						continue;
					}
					if (PruneUtil.IsInside(collider2D, branch, -1f)) {
						branch.InGodRay(this);
					}
				}			
			}
		}
	}

	public void Highlight() {
		// Calls during the fade-in are dropped.
		if (fadingIn) {
			return;
		}

		highlightRatio = 1f;
	}
}
