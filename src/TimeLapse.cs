using UnityEngine;
using System.Collections;

/// <summary>
/// A time lapse: its frames, the children of its object, show one after another over the time
/// given, and the last one stays.
/// </summary>
public class TimeLapse : LittleMissBehaviour {

	public float time = 15f;

	[HideInInspector] public bool isPlaying;
	[HideInInspector] public int frame = -1;

	public void Play() {
		Play(time);
	}

	public void Play(float _time) {
		StopAllCoroutines();
		StartCoroutine(Play_Internal(_time));
	}

	IEnumerator Play_Internal(float _time) {
		isPlaying = true;
		int frames = transform.childCount;
		for (frame = 0; frame < frames; frame++) {
			for (int i = 0; i < frames; i++) {
				transform.GetChild(i).gameObject.SetActive(i == frame);
			}
			yield return new WaitForSeconds(_time / frames);
		}
		frame = frames - 1;
		isPlaying = false;
	}
}
