// The example plays Unity's part: it builds the scenes in code, runs the frame loop and turns typed
// commands into input, one command a line, positions in world units.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public const string USAGE = "commands: touch X Y | drag X Y | release | touch2 X1 Y1 X2 Y2 | drag2 X1 Y1 X2 Y2 | release2 | tap X Y | doubletap X Y | click X Y | button NAME | hold NAME SECONDS | key NAME | wait SECONDS | state | quit";
	const float DRAG_STEP = 0.2f;

	static Vector2[] fingers = new Vector2[2];
	// The view when the fingers went down: a finger stays on its spot of the screen while the camera moves.
	static Vector3 touchCamPos;
	static float touchCamSize;

	public static int Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : GameState.LEVEL_SELECT);
		string line;
		while (!Host.quitRequested && (line = Console.ReadLine()) != null)
		{
			if (!Execute(line, Console.Out)) break;
		}
		return 0;
	}

	/// <summary>Starts the player with a scene, as Unity loads its first scene.</summary>
	public static void Start(string scene)
	{
		Host.Reset();
		Scenes.pointerHandlers.Clear();
		Assets.Build();
		Scenes.Register();
		Host.LoadScene(scene);
		Host.RunFrames(1);
	}

	/// <summary>Runs one command; false once the run should end.</summary>
	public static bool Execute(string line, TextWriter output)
	{
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return true;
		try
		{
			switch (w[0])
			{
				case "touch": Args(w, 2); Touch(); Finger(0, P(w, 1)); Host.Step(); break;
				case "drag": Args(w, 2); Drag(P(w, 1)); break;
				case "release": Args(w, 0); EasyTouch.LiftFinger(0); Host.Step(); break;
				case "touch2": Args(w, 4); Touch(); Finger(0, P(w, 1)); Finger(1, P(w, 3)); Host.Step(); break;
				case "drag2": Args(w, 4); Drag(P(w, 1), P(w, 3)); break;
				case "release2": Args(w, 0); EasyTouch.LiftFinger(0); EasyTouch.LiftFinger(1); Host.Step(); break;
				case "tap": Args(w, 2); Tap(P(w, 1)); break;
				case "doubletap": Args(w, 2); Tap(P(w, 1)); Tap(P(w, 1)); break;
				case "click": Args(w, 2); Click(P(w, 1)); break;
				case "button": Args(w, 1); Press(w[1], 0); break;
				case "hold": Args(w, 2); Press(w[1], F(w[2])); break;
				case "key": Args(w, 1); Key(w[1]); break;
				case "wait": Args(w, 1); Host.RunSeconds(F(w[1])); break;
				case "state": Args(w, 0); State.Print(output); break;
				case "quit": return false;
				default: throw new FormatException("unknown command '" + w[0] + "'; " + USAGE);
			}
		}
		catch (FormatException e)
		{
			output.WriteLine("error: " + e.Message);
		}
		return !Host.quitRequested;
	}

	static void Args(string[] w, int n)
	{
		if (w.Length != n + 1) throw new FormatException("'" + w[0] + "' takes " + n + " argument(s)");
	}

	static float F(string s)
	{
		if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) throw new FormatException("'" + s + "' is not a number");
		return f;
	}

	static Vector2 P(string[] w, int i) => new Vector2(F(w[i]), F(w[i + 1]));

	static Vector2 Screen(Vector2 world) => Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0));

	static void Touch()
	{
		touchCamPos = Camera.main.transform.position;
		touchCamSize = Camera.main.orthographicSize;
	}

	/// <summary>A finger at that world point of the view the touch began in.</summary>
	static void Finger(int i, Vector2 world)
	{
		fingers[i] = world;
		float aspect = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
		EasyTouch.SetFinger(i, new Vector2(((world.x - touchCamPos.x) / (touchCamSize * aspect) + 1) / 2 * UnityEngine.Screen.width,
			((world.y - touchCamPos.y) / touchCamSize + 1) / 2 * UnityEngine.Screen.height));
	}

	/// <summary>Moves the fingers there in steps of at most DRAG_STEP world units, a frame each.</summary>
	static void Drag(params Vector2[] to)
	{
		float dist = Enumerable.Range(0, to.Length).Max(i => Vector2.Distance(fingers[i], to[i]));
		int steps = Math.Max(1, (int)Math.Ceiling(dist / DRAG_STEP));
		Vector2[] from = (Vector2[])fingers.Clone();
		for (int s = 1; s <= steps; s++)
		{
			for (int i = 0; i < to.Length; i++) Finger(i, Vector2.Lerp(from[i], to[i], (float)s / steps));
			Host.Step();
		}
	}

	static void Tap(Vector2 world)
	{
		Touch();
		Finger(0, world);
		Host.Step();
		EasyTouch.LiftFinger(0);
		Host.Step();
	}

	static void Click(Vector2 world)
	{
		Input.SetMouse(Screen(world));
		Input.MouseButton(true);
		Host.Step();
		Input.MouseButton(false);
		Host.Step();
	}

	static void Key(string name)
	{
		if (!Input.TryKey(name, out KeyCode key)) throw new FormatException("unknown key '" + name + "'");
		Input.PressKey(key);
		Host.Step();
		Input.ReleaseKey(key);
		Host.Step();
	}

	/// <summary>
	/// Presses a shown button, holding it that long; a button wired to pointer down and up gets both.
	/// An error in its handler is printed and the run goes on, as for messages.
	/// </summary>
	static void Press(string name, float seconds)
	{
		Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
		if (button == null) throw new FormatException("no button '" + name + "' on screen");
		for (Transform t = button.transform; t != null; t = t.parent)
		{
			CanvasGroup g = t.GetComponent<CanvasGroup>();
			if (g != null && !g.interactable) throw new FormatException("button '" + name + "' is not interactable: its group '" + t.name + "' is not");
		}
		if (!button.interactable) throw new FormatException("button '" + name + "' is not interactable");
		try
		{
			if (Scenes.pointerHandlers.TryGetValue(name, out var handlers))
			{
				handlers.down();
				Host.RunSeconds(Math.Max(seconds, Time.unscaledDeltaTime));
				handlers.up();
			}
			else
			{
				Host.RunSeconds(seconds);
				button.onClick.Invoke();
			}
		}
		catch (Exception e)
		{
			Host.Report(e);
		}
		Host.Step();
	}
}
