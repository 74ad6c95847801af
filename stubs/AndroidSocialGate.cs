// Stand-in for the share-sheet plug-in's AndroidSocialGate: writes the shared picture and text to a
// folder instead of opening the system's share sheet.
using System.IO;
using UnityEngine;

public static class AndroidSocialGate
{
	/// <summary>Where shares land: share-N.png and share-N.txt (caption, subject and message).</summary>
	public static string shareFolder = Path.Combine(Application.persistentDataPath, "shared");
	public static int shareCount;

	public static void StartShareIntent(string caption, string message, Texture2D texture, string subject = "")
	{
		Directory.CreateDirectory(shareFolder);
		shareCount++;
		string baseName = Path.Combine(shareFolder, "share-" + shareCount);
		File.WriteAllBytes(baseName + ".png", texture.EncodeToPNG());
		File.WriteAllText(baseName + ".txt", caption + "\n" + subject + "\n" + message + "\n");
	}
}
