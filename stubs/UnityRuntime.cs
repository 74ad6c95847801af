// Stand-in for Unity's runtime services (Time, Screen, Input, KeyCode, Application, PlayerPrefs,
// Debug, QualitySettings, ScreenCapture, SystemLanguage and UnityEngine.SceneManagement). Time
// moves in fixed steps that Host drives; input is fed by the host; PlayerPrefs persist to a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Each frame adds 1/60 s to the clock, or 1/captureFramerate when that is above zero, scaled
	/// by timeScale; Unity instead measures real elapsed time unless captureFramerate is set.
	/// </summary>
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static int frameCount { get; private set; }
		public static float timeScale = 1f;
		public static int captureFramerate;
		internal static float Step => captureFramerate > 0 ? 1f / captureFramerate : 1f / 60f;
		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = Step;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			realtimeSinceStartup += unscaledDeltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0; frameCount = 0; timeScale = 1; captureFramerate = 0; }
	}

	public static class Screen
	{
		/// <summary>
		/// These stay at 768 by 1024 unless code assigns them, whereas Unity reports the real
		/// screen or window size.
		/// </summary>
		public static int width = 768, height = 1024;
		public static float dpi = 132;
	}

	public enum KeyCode { None, Space, Escape, Menu, Return, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

	/// <summary>Keys and the mouse, fed by the host: a press or release counts from the next frame on.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<(KeyCode key, bool press)> keyQueue = new List<(KeyCode, bool)>();
		static bool mouseHeld, mouseDown, mouseUp;
		static readonly List<bool> mouseQueue = new List<bool>();
		public static Vector3 mousePosition;
		internal static bool mousePresent;

		public static bool GetKeyDown(KeyCode k) => down.Contains(k);
		public static bool GetKeyUp(KeyCode k) => up.Contains(k);
		public static bool GetKeyDown(string name) => TryKey(name, out KeyCode k) && down.Contains(k);
		/// <summary>
		/// Only button 0 is tracked, so any other button always gives false here, unlike Unity,
		/// which also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

		/// <summary>Unity's key names: "space", "escape", "5", "a".</summary>
		public static bool TryKey(string name, out KeyCode key)
		{
			name = name.Trim();
			if (name.Length == 1 && char.IsDigit(name[0])) name = "Alpha" + name;
			return Enum.TryParse(name, true, out key) && key != KeyCode.None;
		}
		public static void PressKey(KeyCode k) => keyQueue.Add((k, true));
		public static void ReleaseKey(KeyCode k) => keyQueue.Add((k, false));
		public static void SetMouse(Vector3 screenPosition) { mousePresent = true; mousePosition = screenPosition; }
		public static void MouseButton(bool press) => mouseQueue.Add(press);

		internal static void BeginFrame()
		{
			down.Clear(); up.Clear(); mouseDown = mouseUp = false;
			// One press and one release of the same key per frame, so a typed key is down one frame.
			var seen = new HashSet<KeyCode>();
			foreach (var e in keyQueue.ToList())
			{
				if (!seen.Add(e.key)) break;
				keyQueue.Remove(e);
				if (e.press) { if (held.Add(e.key)) down.Add(e.key); }
				else if (held.Remove(e.key)) up.Add(e.key);
			}
			if (mouseQueue.Count > 0)
			{
				bool press = mouseQueue[0];
				mouseQueue.RemoveAt(0);
				if (press && !mouseHeld) mouseDown = true;
				if (!press && mouseHeld) mouseUp = true;
				mouseHeld = press;
			}
		}
		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); keyQueue.Clear(); mouseQueue.Clear(); mouseHeld = mouseDown = mouseUp = mousePresent = false; }
	}

	public enum SystemLanguage { English, French, German, Spanish, Italian, Japanese, Korean, Chinese, Russian, Portuguese, Dutch, Unknown }

	public static class Application
	{
		public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-stand-in");
		/// <summary>The machine's language, from its current UI culture, as Unity takes the system's.</summary>
		public static SystemLanguage systemLanguage = Enum.TryParse((CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture : CultureInfo.CurrentUICulture.Parent).EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
		/// <summary>Addresses opened, newest last; each is printed too.</summary>
		public static readonly List<string> openedURLs = new List<string>();
		public static void OpenURL(string url) { openedURLs.Add(url); Console.WriteLine("open url: " + url); }
		public static void Quit() => Host.quitRequested = true;
	}

	/// <summary>Kept in memory and saved to prefs.txt under Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.txt");
		static Dictionary<string, string> Values => values ?? (values = Load());
		static Dictionary<string, string> Load()
		{
			var d = new Dictionary<string, string>();
			if (File.Exists(FilePath))
				foreach (string line in File.ReadAllLines(FilePath))
				{
					int i = line.IndexOf('=');
					if (i > 0) d[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
				}
			return d;
		}
		/// <summary>Drops what is in memory, so the next read comes from the file.</summary>
		public static void Reload() => values = null;
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
		/// <summary>
		/// The file is rewritten on every SetString, whereas Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Log and LogWarning print nothing here, unlike Unity, which writes them to the console
		/// and log; only LogError writes, to standard error.
		/// </summary>
		public static void Log(object message) { }
		public static void LogWarning(object message) { }
		public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
		public static void Break() { }
	}

	public static class QualitySettings { public static int antiAliasing; }

	public static class ScreenCapture
	{
		/// <summary>Writes a blank PNG of the screen's size times the multiplier.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
			Directory.CreateDirectory(dir);
			var tex = new Texture2D(Screen.width * Math.Max(1, superSize), Screen.height * Math.Max(1, superSize), TextureFormat.RGB24, false);
			File.WriteAllBytes(filename, tex.EncodeToPNG());
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }
		public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	public static class SceneManager
	{
		internal static Scene active = new Scene("", -1);
		public static Scene GetActiveScene() => active;
		/// <summary>Happens at the end of the frame, as in Unity.</summary>
		public static void LoadScene(string sceneName) => Host.pendingScene = sceneName;
		public static void LoadScene(int sceneBuildIndex) => Host.pendingScene = Host.sceneNames[sceneBuildIndex];
	}
}
