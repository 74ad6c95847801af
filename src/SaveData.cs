using System;

public enum LEVEL_STATE { LOCKED, UNLOCKED, SKIPPED, COMPLETED }

/// <summary>
/// Progress kept between runs, saved through PlayerPrefsSerializer.
/// </summary>
[Serializable]
public class SaveData
{
	public LEVEL_STATE[] levelStates;
	public bool[] foundSecrets;
	public bool finishedGame;
	public bool sfxToggle = true;

	public SaveData(int numLevels) {
		levelStates = new LEVEL_STATE[numLevels];
		foundSecrets = new bool[numLevels];
		// the first level is always open
		if (numLevels > 0) {
			levelStates[0] = LEVEL_STATE.UNLOCKED;
		}
	}
}
