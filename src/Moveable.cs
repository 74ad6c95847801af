/*
 * Base for scene objects moved by iTween, handling their start timing, slowing and rewinding.
 * Awake records the start transform and the sprite whose colour is tinted. Start either lets the
 * tweens run at once or holds them in PlayTween until the intro and player conditions are met, and
 * in both paths GetTweens then collects the iTween components. Slow must be called every frame to
 * stay in effect, because LateUpdate undoes it in any frame where it wasn't called.
 */
using UnityEngine;
using System.Collections;

public class Moveable : LittleMissBehaviour {

	public bool tweenWaitForIntro;
	public float delayAfterIntro;
	public bool tweenWaitForPlayer1;
	public float tweenWaitForPlayerProximity;

	public Color slowColor;

	public SpriteRenderer spriteOverride;

	public bool rewind;

	 protected iTweenEvent tweenEvent;
	 protected iTween[] tweens;

	 protected Color defaultColor;

	 protected bool hasSlowed;

	 protected bool resetSlow;

	 protected bool canBeSlowed = true;

	 protected SpriteRenderer sprite;

	 protected Vector3 startPos, startScale, startRot;

	 protected virtual void Awake() {
		 startPos = transform.position;
		 startScale = transform.localScale;
		 startRot = transform.eulerAngles;

		 if (spriteOverride != null) {
			 sprite = spriteOverride;
		 } else if (spriteRenderer != null) {
			 sprite = spriteRenderer;
		 }

		 // Used as the colour Unslow tints back to.
		 defaultColor = sprite != null ? sprite.color : Color.black;
	 }

	 protected virtual void Start() {
		 tweenEvent = GetComponent<iTweenEvent>();

		 if (tweenWaitForIntro || tweenWaitForPlayer1) {
			 // Automatic play is turned off so PlayTween decides when the tween starts.
			 tweenEvent.playAutomatically = false;

			 StartCoroutine(PlayTween());
		 } else if (tweenEvent != null) {
			 StartCoroutine(GetTweens());
		 }
	}

	protected IEnumerator GetTweens(float delay = 0f) {
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}

		// Collecting at end of frame picks up iTween components added during that frame.
		yield return new WaitForEndOfFrame();

		 tweens = GetComponents<iTween>();
	}

	protected void Destroy() {
		Destroy(gameObject);
	}

	protected IEnumerator PlayTween() {
		if (tweenWaitForIntro) {
			yield return new WaitForSeconds(1.5f); // hard-coding transition time to help gameplay sync

			if (delayAfterIntro > 0f) {
				yield return new WaitForSeconds(delayAfterIntro);
			}
		}

		if (tweenWaitForPlayer1) {
			   // hard-wire these events to maintain gameplay sync
			   while (!GameState.Instance.player.plantedTree) {
				   yield return new WaitForSeconds(0.1f);
			   }

			   if (tweenWaitForPlayerProximity > 0f) {
				   // Example: proximity 5, node y 20: it waits while scrollPos is below 15, as 20
				   // - 12 = 8 is still above 5.
				   while (transform.position.y - GameState.Instance.player.scrollPos > tweenWaitForPlayerProximity) {
					   yield return new WaitForSeconds(0.1f);
				   }
			   }
		}

		if (tweenEvent != null) {
			tweenEvent.Play();
		}

		StartCoroutine(GetTweens(0f));
	}

	protected virtual void LateUpdate() {
		// Slow clears resetSlow, so in that frame this skips; in the next frame without a Slow
		// call the flag is still set and the tweens return to full speed.
		if (resetSlow) {
			Unslow();
		}

		resetSlow = true;
	}

	 public void Slow(float rate) {
		   if (!canBeSlowed || tweens == null || tweens.Length == 0) {
			   return;
		   }

		 resetSlow = false;
		 foreach (iTween tween in tweens) {
			 tween.rate = rate;
		 }

		 // The tint starts only on the first slowed frame, not each frame Slow is called again.
		 if (!hasSlowed && sprite != null) {
			 GameState.Instance.ColorTo(sprite.gameObject, slowColor, 0.5f);
		 }

		 hasSlowed = true;
	 }

	 public void Unslow() {
		   if (!canBeSlowed || tweens == null || tweens.Length == 0) {
			   return;
		   }

		 foreach (iTween tween in tweens) {
			 tween.rate = 1f;
		 }

		 if (hasSlowed && sprite != null) {
			 GameState.Instance.ColorTo(sprite.gameObject, defaultColor, 0.5f);
		 }

		 hasSlowed = false;
	 }

	 public void Rewind() {
		 if (!rewind) {
			 return;
		 }

		 StartCoroutine(Rewind_Internal());
	 }

	 private IEnumerator Rewind_Internal() {
		 // Stopping both tween systems first keeps them from fighting the return moves.
		 iTween.Stop(gameObject);
		 LeanTween.cancel(gameObject);

		 float time = 1f;

		 // Only differing parts of the transform are tweened back, each over one second.
		 if (transform.position != startPos) {
			 iTween.MoveTo(gameObject, iTween.Hash("position", startPos, "time", time, "easetype", iTween.EaseType.easeInOutExpo));
		 }

		 if (transform.localScale != startScale) {
			 iTween.ScaleTo(gameObject, iTween.Hash("scale", startScale, "time", time, "easetype", iTween.EaseType.easeInOutExpo));
		 }

		 if (transform.eulerAngles != startRot) {
			 iTween.RotateTo(gameObject, iTween.Hash("rotation", startRot, "time", time, "easetype", iTween.EaseType.easeInOutExpo));
		 }

		 yield return new WaitForSeconds(time);

		 // Once back at the start, the tween event replays and the tween list is rebuilt.
		 if (tweenEvent != null) {
			 tweenEvent.Play();
		 }

		 StartCoroutine(GetTweens());
	 }
}
