/*
 * Runs an entrance when a level is active. The object starts at local y 10.5 and eases down to 7.5
 * over 7 seconds, while its shadow is first made transparent and then fades back to its original
 * color from the 2-second mark.
 */
using UnityEngine;
using System.Collections;

public class RockNodeEntrance : LittleMissBehaviour
{
	public SpriteRenderer shadow;

	private IEnumerator Start()
	{
		// A negative activeLevelIndex leaves the object and its shadow untouched.
		if(GameState.Instance.activeLevelIndex < 0) { yield break; }

		var shadowColor = shadow.color;
		shadow.color = shadowColor.SetAlpha(0f);

		transform.SetLocalPosY(10.5f);
		LeanTween.moveLocalY(gameObject, 7.5f, 7.0f).setEase(LeanTweenType.easeOutSine);

		yield return new WaitForSeconds(2);

		GameState.Instance.ColorTo(shadow.gameObject, shadowColor, 5.0f);
	}
}
