/*
 * Runs a promotional camera move that starts when the 5 key is pressed. The camera jumps to x 9
 * and eases to 3, later sweeps to -5.39, and then moves to -42 while the left shadow fades in to
 * an alpha of 75/255.
 */
using UnityEngine;
using System.Collections;

public class PromoGIF : LittleMissBehaviour
{
	public SpriteRenderer shadowLeftSprite;
	public SpriteRenderer shadowSprite;

	private IEnumerator Start()
	{
		// Polls every frame; nothing else runs until the key goes down.
		while(!Input.GetKeyDown("5")) { yield return null; }

		Camera.main.transform.SetX(9);
		LeanTween.moveX(Camera.main.gameObject, 3f, 0.5f).setEase(LeanTweenType.easeOutCubic);

		yield return new WaitForSeconds(5);

		LeanTween.moveX(Camera.main.gameObject, -5.39f, 1.5f).setEase(LeanTweenType.easeInOutCubic);

		yield return new WaitForSeconds(2.2f);

		shadowLeftSprite.color = shadowLeftSprite.color.SetAlpha(0);
		LeanTween.alpha(shadowLeftSprite.gameObject, 75f / 255f, 1.5f).setEase(LeanTweenType.easeInSine);

		LeanTween.moveX(Camera.main.gameObject, -42f, 2f).setEase(LeanTweenType.easeInOutCubic);

		yield break;
	}
}
