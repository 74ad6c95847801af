using UnityEngine;
using System.Collections;

/// <summary>
/// Scales its object up from nothing as a level starts; isTransitioning holds while it does.
/// </summary>
public class LevelTransitionScale : LittleMissBehaviour {

	public float time = 1.5f;

	[HideInInspector]
	public bool isTransitioning;

	IEnumerator Start() {
		isTransitioning = true;
		Vector3 endScale = transform.localScale;
		transform.localScale = Vector3.zero;

		LeanTween.scale(gameObject, endScale, time).setEase(LeanTweenType.easeInOutSine);
		yield return new WaitForSeconds(time);

		isTransitioning = false;
	}
}
