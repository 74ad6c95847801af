using UnityEngine;
using System;

/// <summary>
/// Plays a cutscene's time lapse.
/// </summary>
public class TimeLapse : LittleMissBehaviour {

	const string CUTSCENES_ISSUE = "Filled by the cutscenes issue.";

	public void Play() { throw new NotImplementedException(CUTSCENES_ISSUE); }
	public void Play(float time) { throw new NotImplementedException(CUTSCENES_ISSUE); }
}
