using System.IO;
using UnityEngine;

/// <summary>Drives the example as a person at it would.</summary>
public static class Play
{
	/// <summary>A new run of the example at that scene, with progress kept in a new folder unless one is given.</summary>
	public static void Start(string scene, string saveFolder = null)
	{
		Application.persistentDataPath = saveFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
		Program.Start(scene);
	}

	/// <summary>Types the commands; returns what they printed.</summary>
	public static string Run(params string[] commands)
	{
		var output = new StringWriter();
		foreach (string c in commands) Program.Execute(c, output);
		return output.ToString();
	}
}
