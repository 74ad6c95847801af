using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled effect that flies from a lost flower to the flower that takes its place, then goes back
/// to its pool.
/// </summary>
public class FruitRedistEffect : LittleMissBehaviour {

	public void Setup(Fruit targetFruit, float time) {
		StartCoroutine(Fly(targetFruit, time));
	}

	IEnumerator Fly(Fruit targetFruit, float time) {
		LeanTween.move(gameObject, targetFruit.transform.position, time).setEase(LeanTweenType.easeInOutSine);
		yield return new WaitForSeconds(time);
		this.Recycle();
	}
}
