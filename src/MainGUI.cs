using UnityEngine;

/// <summary>
/// The level select's GUI; while its settings are open the chapter buttons ignore the mouse.
/// </summary>
public class MainGUI : LittleMissBehaviour {

	[HideInInspector]
	public bool isInSettings = false;

	public static MainGUI Instance { get; private set; }

	void Awake() {
		Instance = this;
	}
}
