/*
 * Saves a SaveData through PlayerPrefsSerializer, reloads PlayerPrefs and reads the data back. It
 * also checks that Encode and Decode round-trip, and that input Decode cannot read gives null
 * rather than an exception.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SerializerTests
{
	[Fact]
	public void SaveThenLoadThroughPlayerPrefs_GivesTheSameData()
	{
		// The data path is set before Host.Reset, so these prefs are kept in a fresh folder of
		// their own.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "serializer-test-" + Path.GetRandomFileName());
		Host.Reset();
		// A new SaveData for 3 levels starts as UNLOCKED, LOCKED, LOCKED with no secrets found, as
		// the assertions below show.
		var data = new SaveData(3);
		data.levelStates[1] = LEVEL_STATE.SKIPPED;
		data.foundSecrets[2] = true;
		data.finishedGame = true;
		PlayerPrefsSerializer.Save("save", data);

		// Reloading makes Load read what was stored, not what is still in memory.
		PlayerPrefs.Reload();
		var loaded = PlayerPrefsSerializer.Load<SaveData>("save");
		Assert.Equal(new[] { LEVEL_STATE.UNLOCKED, LEVEL_STATE.SKIPPED, LEVEL_STATE.LOCKED }, loaded.levelStates);
		Assert.Equal(new[] { false, false, true }, loaded.foundSecrets);
		Assert.True(loaded.finishedGame);
		Assert.Null(PlayerPrefsSerializer.Load<SaveData>("missing"));

		string encoded = PlayerPrefsSerializer.Encode(data);
		Assert.True(PlayerPrefsSerializer.Decode<SaveData>(encoded).finishedGame);
		// Valid Base64 whose bytes are not a save gives null, just as text that is not Base64
		// does.
		Assert.Null(PlayerPrefsSerializer.Decode<SaveData>(System.Convert.ToBase64String(new byte[] { 1, 2, 3 })));
		Assert.Null(PlayerPrefsSerializer.Decode<SaveData>("not a save!"));
		// Only the game's own types are read back.
		Assert.Null(PlayerPrefsSerializer.Decode<object>(PlayerPrefsSerializer.Encode(new System.Collections.Generic.List<int> { 1 })));
	}
}
