/*
 * Plays the attached clip once after delayBeforeStart seconds at half volume, then after
 * delayBeforeFadeOut fades it to silence over five seconds and stops it.
 */
using UnityEngine;
using System.Collections;

public class BadIntroSound : LittleMissBehaviour {
	
	public float delayBeforeStart = 1;
	public float delayBeforeFadeOut = 3;
		
	private IEnumerator Start() {
		yield return new WaitForSeconds(delayBeforeStart);
		audio.volume = 0.5f;
		audio.Play();
		
		yield return new WaitForSeconds(delayBeforeFadeOut);
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", 5f));
		yield return new WaitForSeconds(5);
		audio.Stop();
	}
}
