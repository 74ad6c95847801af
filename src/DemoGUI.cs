using UnityEngine;
using System;

/// <summary>
/// The demo build's outro splash and restart.
/// </summary>
public class DemoGUI : LittleMissBehaviour {

	const string CUTSCENES_ISSUE = "Filled by the cutscenes issue.";

	public static DemoGUI Instance { get; private set; }

	public void Demo_ShowOutroSplash() { throw new NotImplementedException(CUTSCENES_ISSUE); }
	public void Demo_Restart() { throw new NotImplementedException(CUTSCENES_ISSUE); }
}
