using UnityEngine;

/// <summary>
/// The level select: a planet for each chapter, side by side, with its level buttons around it.
/// The view opens on the chapter last played; the chapter nearest the view is the visible one,
/// its buttons opaque and its music playing, louder the closer the view is to it.
/// </summary>
public class ChapterPlanet : LittleMissBehaviour {

	const float FADED_BUTTON_ALPHA = 0.25f;

	// the planets' centres, one a chapter
	public Transform[] chapters;
	// how far from a planet its music has faded out
	public float musicRadius = 4f;

	[HideInInspector] public bool transitioningToLevel;

	[HideInInspector] public ButtonChapterPlanet activePlanet;

	public static ChapterPlanet Instance { get; private set; }

	void Awake() {
		Instance = this;

		Vector3 start = chapters[GameState.Instance.lastChapterIndex].position;
		Camera.main.transform.position = new Vector3(start.x, start.y, CameraController.DEFAULT_Z);
	}

	/// <summary>
	/// The music follows the view, except while a chosen level's transition fades it out.
	/// </summary>
	void Update() {
		if (transitioningToLevel) {
			return;
		}
		int chapter = GetVisibleChapter();
		float dist = Vector2.Distance(Camera.main.transform.position, chapters[chapter].position);
		Music.Instance.DriveVolumeInChapterPlanet(chapter, Mathf.Clamp01(1f - dist / musicRadius));
	}

	public int GetVisibleChapter() {
		Vector2 view = Camera.main.transform.position;
		int nearest = 0;
		for (int i = 1; i < chapters.Length; i++) {
			if (Vector2.Distance(view, chapters[i].position) < Vector2.Distance(view, chapters[nearest].position)) {
				nearest = i;
			}
		}
		return nearest;
	}

	public float GetButtonAlpha(int chapter) {
		return chapter == GetVisibleChapter() ? 1f : FADED_BUTTON_ALPHA;
	}

	/// <summary>
	/// One level button is active at a time; choosing another clears the last.
	/// </summary>
	public void SetActivePlanet(ButtonChapterPlanet button) {
		if (activePlanet != null && activePlanet != button) {
			activePlanet.ClearActive();
		}
		activePlanet = button;
	}
}
