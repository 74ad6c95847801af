using UnityEngine;

/// <summary>
/// One goal marker. The petals of won flowers fly to it and each one fed makes it glow brighter;
/// a secret star shows only once its flower has revealed it.
/// </summary>
public class Star : LittleMissBehaviour {

	const float PETAL_GLOW = 0.05f;

	public bool isSecret = false;

	[HideInInspector] public int petalsFed;
	[HideInInspector] public bool revealed;

	Color shownColor;

	void Awake() {
		shownColor = spriteRenderer.color;
		if (isSecret) {
			spriteRenderer.color = Util.SetAlpha(shownColor, 0f);
		}
	}

	public void Reveal() {
		revealed = true;
		Toggle(true, 1f);
	}

	public void FeedPetal() {
		petalsFed++;
		transform.localScale = Vector3.one * (1f + PETAL_GLOW * petalsFed);
		spriteRenderer.color = Util.SetAlpha(shownColor, 1f);
	}

	public void Toggle(bool on, float time) {
		GameState.Instance.ColorTo(gameObject, on ? shownColor : Util.SetAlpha(shownColor, 0f), time);
	}
}
