using UnityEngine;
using System;

/// <summary>
/// The credits that roll at the end of the game, once enabled.
/// </summary>
public class EndCredits : LittleMissBehaviour {

	void OnEnable() {
		throw new NotImplementedException("Filled by the cutscenes issue.");
	}
}
