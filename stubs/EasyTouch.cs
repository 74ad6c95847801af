// Stand-in for the EasyTouch plug-in (EasyTouch and Gesture): a component in the scene that turns
// the fingers the host feeds into its static gesture events each frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public int touchCount;
	/// <summary>Screen position; for two fingers, their middle.</summary>
	public Vector2 position;
	public GameObject pickObject;
	public float twoFingerDistance;
	/// <summary>The world point under the touch, at depth z.</summary>
	public Vector3 GetTouchToWordlPoint(float z)
	{
		Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, 0));
		return new Vector3(p.x, p.y, z);
	}
}

public class EasyTouch : MonoBehaviour
{
	public delegate void GestureHandler(Gesture gesture);
	public static event GestureHandler On_TouchStart, On_TouchDown, On_TouchUp, On_SimpleTap, On_DoubleTap;
	public static event GestureHandler On_TouchStart2Fingers, On_TouchDown2Fingers, On_TouchUp2Fingers;

	public const float TapTime = 0.3f;
	public const float TapMoveInches = 0.1f;

	/// <summary>
	/// In this stub, fingers come only from SetFinger and LiftFinger, whereas the EasyTouch plug-in
	/// reads Unity's touch and mouse input itself.
	/// </summary>
	static readonly SortedDictionary<int, Vector2> fingers = new SortedDictionary<int, Vector2>();
	/// <summary>The host puts a finger down or moves it, in screen pixels.</summary>
	public static void SetFinger(int finger, Vector2 screenPosition) => fingers[finger] = screenPosition;
	/// <summary>The host lifts a finger.</summary>
	public static void LiftFinger(int finger) => fingers.Remove(finger);

	readonly Dictionary<int, Vector2> previous = new Dictionary<int, Vector2>();
	readonly Dictionary<int, (float time, Vector2 pos)> starts = new Dictionary<int, (float, Vector2)>();
	float lastTapTime = -1;
	Vector2 lastTapPos;

	void Update()
	{
		var current = new Dictionary<int, Vector2>(fingers);
		int count = current.Count;
		foreach (var f in current)
		{
			if (!previous.ContainsKey(f.Key))
			{
				starts[f.Key] = (Time.realtimeSinceStartup, f.Value);
				On_TouchStart?.Invoke(Make(f.Key, f.Value, count));
			}
			else On_TouchDown?.Invoke(Make(f.Key, f.Value, count));
		}
		foreach (var f in previous.Where(p => !current.ContainsKey(p.Key)).ToList())
		{
			On_TouchUp?.Invoke(Make(f.Key, f.Value, count + 1));
			var start = starts[f.Key];
			bool still = (f.Value - start.pos).magnitude <= TapMoveInches * Screen.dpi;
			if (Time.realtimeSinceStartup - start.time <= TapTime && still && count == 0)
			{
				if (lastTapTime >= 0 && Time.realtimeSinceStartup - lastTapTime <= TapTime * 2 && (f.Value - lastTapPos).magnitude <= TapMoveInches * Screen.dpi)
				{
					lastTapTime = -1;
					On_DoubleTap?.Invoke(Make(f.Key, f.Value, 1));
				}
				else
				{
					lastTapTime = Time.realtimeSinceStartup;
					lastTapPos = f.Value;
					On_SimpleTap?.Invoke(Make(f.Key, f.Value, 1));
				}
			}
		}
		if (count >= 2)
		{
			Gesture two = TwoFingers(current);
			if (previous.Count < 2) On_TouchStart2Fingers?.Invoke(two);
			else On_TouchDown2Fingers?.Invoke(two);
		}
		else if (previous.Count >= 2) On_TouchUp2Fingers?.Invoke(TwoFingers(previous));
		previous.Clear();
		foreach (var f in current) previous[f.Key] = f.Value;
	}

	static Gesture TwoFingers(Dictionary<int, Vector2> set)
	{
		Vector2 a = set.Values.First(), b = set.Values.Skip(1).First();
		Gesture g = Make(-1, (a + b) / 2, set.Count);
		g.twoFingerDistance = (a - b).magnitude;
		return g;
	}

	static Gesture Make(int finger, Vector2 pos, int count)
	{
		var g = new Gesture { fingerIndex = finger, position = pos, touchCount = count };
		if (Camera.main)
		{
			Vector2 world = g.GetTouchToWordlPoint(0);
			g.pickObject = FindObjectsOfType<Collider2D>().LastOrDefault(c => c.enabled && c.OverlapPoint(world))?.gameObject;
		}
		return g;
	}
}
