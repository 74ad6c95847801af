using UnityEngine;

/// <summary>
/// The demo build's GUI: its outro splash, and the restart that starts the demo over from the
/// first level.
/// </summary>
public class DemoGUI : LittleMissBehaviour {

	public CanvasGroup outroSplashGroup;

	public static DemoGUI Instance { get; private set; }

	void Awake() {
		Instance = this;
	}

	public void Demo_ShowOutroSplash() {
		GameGUI.Instance.FadeGroupIn(outroSplashGroup, 2f);
	}

	public void Demo_Restart() {
		GameState.Instance.LoadLevel(0, false);
	}
}
