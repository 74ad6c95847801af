/*
 * Plays looping chapter music from a single persistent instance, with fades, ducking and direct
 * volume control. PlayMusicForChapter and PlayEndingMusic set a clip and a target volume, then
 * FadeIn rises from silence to it; DuckIn and DuckOut scale around that target. FadeOut ends with
 * a delayed pause, which a later FadeIn cancels.
 */
using UnityEngine;
using System.Collections;

public class Music : LittleMissBehaviour {

	public AudioClip[] chapterClips;
	/// <summary>
	/// Indexed with the same chapter index as chapterClips, so the two arrays need matching
	/// lengths.
	/// </summary>
	public float[] chapterVolumes;

	public InfectStinger infectStinger;

	public AudioClip endingMusicClip;

	private float defaultVolume;

	/// <summary>
	/// Starts at -1 so the first DriveVolumeInChapterPlanet call always loads a clip.
	/// </summary>
	private int currChapterIndex = -1;

	public static Music Instance { get; private set; }

	private void Awake() {
		// Make sure this object always persists between levels, and there's only ever 1 of them
		if (Instance != null && Instance != this) {
		      // A second copy removes only this component, leaving the first instance in charge.
		      Destroy(this);
		      return;
		}

		Instance = this;

		DontDestroyOnLoad(gameObject);

		Init();
	}

	private void Init() {
		defaultVolume = audio.volume;

		PlayMusicForChapter(GameState.Instance.chapterIndex);
	}

	public void PlayMusicForChapter(int chapterIndex, bool restart = false) {
		audio.clip = chapterClips[chapterIndex];
		audio.loop = true;

		defaultVolume = chapterVolumes[chapterIndex];

		// Stopping lets the Play in FadeIn start the clip from the beginning.
		if (restart) {
			audio.Stop();
		}

		FadeIn(2f);
	}

	public void PlayEndingMusic() {
		audio.clip = endingMusicClip;
		audio.loop = true;

		defaultVolume = 1f;

		FadeIn(2f);
	}

	public void FadeIn(float time = 2f) {
		if (!audio.isPlaying) {
			audio.Play();
		}

		audio.volume = 0f;

		iTween.Stop(gameObject);
		// Cancels a pending pause from FadeOut, so fading in right after fading out keeps the
		// music playing.
		StopAllCoroutines();

		iTween.AudioTo(gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.easeInQuad, "time", time));
	}

	public void FadeOut(float time = 3f) {
		iTween.Stop(gameObject);
		iTween.AudioTo(gameObject, iTween.Hash("volume", 0f, "easetype", iTween.EaseType.easeInQuad, "time", time));

		StartCoroutine(Stop(time));
	}

	public void DriveVolumeInChapterPlanet(int chapterIndex, float ratio) {
		// The clip is swapped only when the chapter changes, so repeated calls just set the
		// volume.
		if (chapterIndex != currChapterIndex) {
			currChapterIndex = chapterIndex;
			audio.Stop();

			audio.clip = chapterClips[chapterIndex];
			audio.loop = true;
			defaultVolume = chapterVolumes[chapterIndex];

			audio.Play();
		}

		// Example: chapter volume 0.8 at ratio 0.5 gives 0.4.
		audio.volume = defaultVolume * ratio;
	}

	private IEnumerator Stop(float time = 1f) {
		yield return new WaitForSeconds(time);

		audio.Pause();
	}

	public void DuckIn(float time = 1f, float volumeRatio = 0.2f) {
		// Example: default 0.8 with the usual ratio of 0.2 ducks to 0.16.
		float toVolume = defaultVolume * volumeRatio;

		if (audio.volume == toVolume) {
			return;
		}

		iTween.Stop(gameObject);
		iTween.AudioTo(gameObject, iTween.Hash("volume", toVolume, "easetype", iTween.EaseType.easeInQuad, "time", time));
	}

	public void DuckOut(float time = 1f) {
		if (audio.volume == defaultVolume) {
			return;
		}

		iTween.Stop(gameObject);
		iTween.AudioTo(gameObject, iTween.Hash("volume", defaultVolume, "easetype", iTween.EaseType.linear, "time", time));
	}

	public void ResetVolume() {
		audio.volume = defaultVolume;
	}
}
