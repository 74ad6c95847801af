/*
 * Hides its object on load; once reactivated, switches the game into trailer mode after that frame
 * renders.
 */
using UnityEngine;
using System.Collections;

public class ScreenCaptureRig : LittleMissBehaviour {
	void Awake() {
		this.gameObject.SetActive(false);
	}
	
	// Use this for initialization
	IEnumerator Start () {
		yield return new WaitForEndOfFrame();
		GameState.Instance.TrailerMode();
	}
}
