using UnityEngine;
using System.Collections;

/// <summary>
/// The credits: once enabled they roll up over rollTime, then the game goes back to the level
/// select.
/// </summary>
public class EndCredits : LittleMissBehaviour {

	public float rollTime = 20f;
	public float rollDistance = 10f;

	[HideInInspector] public bool rolling;

	void OnEnable() {
		StartCoroutine(Roll());
	}

	IEnumerator Roll() {
		rolling = true;
		LeanTween.moveLocalY(gameObject, transform.localPosition.y + rollDistance, rollTime);
		yield return new WaitForSeconds(rollTime);
		rolling = false;
		GameState.Instance.LoadLevelSelect(true);
	}
}
