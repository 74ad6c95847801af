// Stand-ins for the tween plug-ins LeanTween (LeanTween, LTDescr, LTBezierPath, LeanTweenType) and
// iTween (iTween, iTween.EaseType, iTweenEvent, iTweenPath): tweens that really move, scale,
// rotate, fade and call back over scaled time, each frame, with the ease types the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Easing
{
	public static float Apply(string ease, float t)
	{
		switch (ease)
		{
			case "easeInQuad": return t * t;
			case "easeOutQuad": return t * (2 - t);
			case "easeInOutQuad": return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
			case "easeInCubic": return t * t * t;
			case "easeOutCubic": { float u = t - 1; return u * u * u + 1; }
			case "easeInOutCubic": return t < 0.5f ? 4 * t * t * t : (t - 1) * (2 * t - 2) * (2 * t - 2) + 1;
			case "easeInSine": return 1 - Mathf.Cos(t * Mathf.PI / 2);
			case "easeOutSine": return Mathf.Sin(t * Mathf.PI / 2);
			case "easeInOutSine": return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
			case "easeInOutExpo":
				if (t <= 0 || t >= 1) return t;
				return t < 0.5f ? Mathf.Pow(2, 20 * t - 10) / 2 : (2 - Mathf.Pow(2, -20 * t + 10)) / 2;
			default: return t;
		}
	}

	public static Vector3 Cubic(Vector3[] p, float t) =>
		p[0] * ((1 - t) * (1 - t) * (1 - t)) + p[1] * (3 * (1 - t) * (1 - t) * t) + p[2] * (3 * (1 - t) * t * t) + p[3] * (t * t * t);

	// A Catmull-Rom spline through every node, with the ends repeated.
	public static Vector3 Spline(Vector3[] nodes, float t)
	{
		if (nodes.Length == 1) return nodes[0];
		int sections = nodes.Length - 1;
		int i = Math.Min((int)Math.Floor(t * sections), sections - 1);
		float u = t * sections - i;
		Vector3 a = nodes[Math.Max(i - 1, 0)], b = nodes[i], c = nodes[i + 1], d = nodes[Math.Min(i + 2, sections)];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	public static float Angle(float from, float to, float t) => from + Mathf.DeltaAngle(from, to) * t;
}

public enum LeanTweenType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInSine, easeOutSine, easeInOutSine }

public class LTBezierPath
{
	/// <summary>Start, first control, second control, end.</summary>
	public Vector3[] pts;
	public LTBezierPath(Vector3[] pts) { this.pts = pts; }
}

public class LTDescr
{
	internal GameObject target;
	internal float time, passed;
	internal string ease = "linear";
	internal AnimationCurve curve;
	internal Action<float> apply;
	internal Action<float> onUpdate;
	internal float from, to;

	public LTDescr setEase(LeanTweenType type) { ease = type.ToString(); curve = null; return this; }
	public LTDescr setEase(AnimationCurve curve) { this.curve = curve; return this; }
	public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }

	internal bool Step(float dt)
	{
		passed += dt;
		float ratio = time <= 0 ? 1 : Mathf.Clamp01(passed / time);
		float k = curve != null ? curve.Evaluate(ratio) : Easing.Apply(ease, ratio);
		apply?.Invoke(k);
		onUpdate?.Invoke(from + (to - from) * k);
		return ratio >= 1;
	}
}

/// <summary>Advances every LeanTween tween each frame, from an updater object kept across scenes.</summary>
public class LeanTween : MonoBehaviour
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTween updater;

	void Update()
	{
		foreach (LTDescr d in tweens.ToList())
		{
			if (!tweens.Contains(d)) continue;
			if (!d.target) { tweens.Remove(d); continue; }
			if (d.Step(Time.deltaTime)) tweens.Remove(d);
		}
	}

	static LTDescr Add(GameObject target, float time, Action<float> apply)
	{
		if (!updater)
		{
			tweens.Clear();
			var go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			updater = go.AddComponent<LeanTween>();
		}
		var d = new LTDescr { target = target, time = time, apply = apply };
		tweens.Add(d);
		return d;
	}

	public static void cancel(GameObject target) => tweens.RemoveAll(d => d.target == target);

	public static LTDescr scale(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.localScale;
		return Add(go, time, k => t.localScale = Vector3.LerpUnclamped(from, to, k));
	}
	public static LTDescr scale(RectTransform rect, Vector3 to, float time) => scale(rect.gameObject, to, time);

	public static LTDescr move(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.position;
		return Add(go, time, k => t.position = Vector3.LerpUnclamped(from, to, k));
	}
	public static LTDescr move(GameObject go, Vector3[] bezier, float time)
	{
		Transform t = go.transform;
		return Add(go, time, k => t.position = Easing.Cubic(bezier, k));
	}
	public static LTDescr moveX(GameObject go, float to, float time)
	{
		Transform t = go.transform;
		float from = t.position.x;
		return Add(go, time, k => t.position = new Vector3(from + (to - from) * k, t.position.y, t.position.z));
	}
	public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.localPosition;
		return Add(go, time, k => t.localPosition = Vector3.LerpUnclamped(from, to, k));
	}
	public static LTDescr moveLocalY(GameObject go, float to, float time)
	{
		Transform t = go.transform;
		float from = t.localPosition.y;
		return Add(go, time, k => t.localPosition = new Vector3(t.localPosition.x, from + (to - from) * k, t.localPosition.z));
	}

	public static LTDescr rotate(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.eulerAngles;
		return Add(go, time, k => t.eulerAngles = new Vector3(Easing.Angle(from.x, to.x, k), Easing.Angle(from.y, to.y, k), Easing.Angle(from.z, to.z, k)));
	}
	public static LTDescr rotateLocal(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.localEulerAngles;
		return Add(go, time, k => t.localEulerAngles = new Vector3(Easing.Angle(from.x, to.x, k), Easing.Angle(from.y, to.y, k), Easing.Angle(from.z, to.z, k)));
	}
	/// <summary>Turns the z angle by the plain difference, so a target past 360 spins more than once.</summary>
	public static LTDescr rotateZ(GameObject go, float to, float time)
	{
		Transform t = go.transform;
		Vector3 e = t.eulerAngles;
		return Add(go, time, k => t.eulerAngles = new Vector3(e.x, e.y, e.z + (to - e.z) * k));
	}

	/// <summary>The alpha of the object's SpriteRenderer, or of its UI Graphic.</summary>
	public static LTDescr alpha(GameObject go, float to, float time)
	{
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		UnityEngine.UI.Graphic g = go.GetComponent<UnityEngine.UI.Graphic>();
		float from = sr ? sr.color.a : g ? g.color.a : 1f;
		return Add(go, time, k =>
		{
			float a = from + (to - from) * k;
			if (sr) sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, a);
			else if (g) g.color = new Color(g.color.r, g.color.g, g.color.b, a);
		});
	}
	public static LTDescr alpha(RectTransform rect, float to, float time) => alpha(rect.gameObject, to, time);

	public static LTDescr value(GameObject go, float from, float to, float time)
	{
		LTDescr d = Add(go, time, null);
		d.from = from;
		d.to = to;
		return d;
	}
}

/// <summary>One tween, as a component on the tweened object; removed when it ends or is stopped.</summary>
public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInSine, easeOutSine, easeInOutSine, easeInOutExpo }
	public enum LoopType { none, loop, pingPong }

	public float rate = 1f;
	public string tweenName = "";
	internal Hashtable args;
	internal Action<float> apply;
	float time, passed;
	string ease;
	LoopType loop;
	bool backwards, stopped;

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable(StringComparer.OrdinalIgnoreCase);
		// With an odd number of arguments, this stub silently drops the last one, whereas iTween
		// logs an error and returns null.
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	/// <summary>
	/// Only the name, time, easetype and looptype arguments are read here. iTween's delay, speed,
	/// ignoretimescale and oncomplete style callbacks have no effect in this stub.
	/// </summary>
	static iTween Launch(GameObject target, Hashtable args, Func<iTween, Action<float>> setup)
	{
		iTween tw = target.AddComponent<iTween>();
		tw.args = args;
		tw.tweenName = args["name"] as string ?? "";
		tw.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		// Easing.Apply has no case for "easeOutExpo", so a tween launched without an easetype runs
		// linearly in this stub. iTween would ease it out exponentially.
		tw.ease = args["easetype"]?.ToString() ?? "easeOutExpo";
		tw.loop = args["looptype"] is LoopType l ? l : args["looptype"] is string s && Enum.TryParse(s, true, out LoopType p) ? p : LoopType.none;
		tw.apply = setup(tw);
		return tw;
	}

	void Update()
	{
		if (stopped) return;
		passed += Time.deltaTime * rate;
		float ratio = time <= 0 ? 1 : Mathf.Clamp01(passed / time);
		float k = Easing.Apply(ease, backwards ? 1 - ratio : ratio);
		apply(k);
		if (ratio < 1) return;
		if (loop == LoopType.none) { stopped = true; Destroy(this); return; }
		passed = 0;
		if (loop == LoopType.pingPong) backwards = !backwards;
	}

	static float F(Hashtable a, string key, float otherwise) => a.ContainsKey(key) ? Convert.ToSingle(a[key]) : otherwise;

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, tw =>
		{
			Transform t = target.transform;
			Vector3 from = t.position;
			if (args["path"] is Vector3[] path)
			{
				Vector3[] nodes = new[] { from }.Concat(path.Skip(from == path[0] ? 1 : 0)).ToArray();
				return k => t.position = Easing.Spline(nodes, k);
			}
			Vector3 to = args["position"] is Vector3 p ? p : new Vector3(F(args, "x", from.x), F(args, "y", from.y), F(args, "z", from.z));
			return k => t.position = Vector3.LerpUnclamped(from, to, k);
		});
	}
	/// <summary>Puts the object at the given place at once and moves it back to where it was.</summary>
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Transform t = target.transform;
		Vector3 to = t.position;
		Vector3 from = args["position"] is Vector3 p ? p : new Vector3(F(args, "x", to.x), F(args, "y", to.y), F(args, "z", to.z));
		t.position = from;
		Launch(target, args, tw => k => t.position = Vector3.LerpUnclamped(from, to, k));
	}
	public static void MoveBy(GameObject target, Hashtable args)
	{
		Launch(target, args, tw =>
		{
			Transform t = target.transform;
			Vector3 from = t.position, by = args["amount"] is Vector3 a ? a : new Vector3(F(args, "x", 0), F(args, "y", 0), F(args, "z", 0));
			return k => t.position = from + by * k;
		});
	}
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, tw =>
		{
			Transform t = target.transform;
			Vector3 from = t.localScale;
			Vector3 to = args["scale"] is Vector3 s ? s : new Vector3(F(args, "x", from.x), F(args, "y", from.y), F(args, "z", from.z));
			return k => t.localScale = Vector3.LerpUnclamped(from, to, k);
		});
	}
	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, tw =>
		{
			Transform t = target.transform;
			Vector3 from = t.eulerAngles;
			Vector3 to = args["rotation"] is Vector3 r ? r : new Vector3(F(args, "x", from.x), F(args, "y", from.y), F(args, "z", from.z));
			return k => t.eulerAngles = new Vector3(Easing.Angle(from.x, to.x, k), Easing.Angle(from.y, to.y, k), Easing.Angle(from.z, to.z, k));
		});
	}
	/// <summary>Volume and pitch of the AudioSource on the object.</summary>
	public static void AudioTo(GameObject target, Hashtable args)
	{
		Launch(target, args, tw =>
		{
			AudioSource src = target.GetComponent<AudioSource>();
			if (!src) return k => { };
			float v0 = src.volume, p0 = src.pitch, v1 = F(args, "volume", v0), p1 = F(args, "pitch", p0);
			return k => { src.volume = v0 + (v1 - v0) * k; src.pitch = p0 + (p1 - p0) * k; };
		});
	}
	/// <summary>Calls the onupdate method by name, on the onupdatetarget object, with the value each frame.</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, tw =>
		{
			float from = F(args, "from", 0), to = F(args, "to", 0);
			GameObject receiver = args["onupdatetarget"] as GameObject ?? target;
			string method = args["onupdate"] as string;
			return k =>
			{
				if (method == null || !receiver) return;
				foreach (Component c in receiver.GetComponents<Component>())
				{
					MethodInfo m = null;
					for (Type ty = c.GetType(); m == null && ty != null; ty = ty.BaseType)
						m = ty.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(float) }, null);
					m?.Invoke(c, new object[] { from + (to - from) * k });
				}
			};
		});
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween tw in target.GetComponents<iTween>()) { tw.stopped = true; Destroy(tw); }
	}
	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tw in target.GetComponents<iTween>()) if (tw.tweenName == name) { tw.stopped = true; Destroy(tw); }
	}

	/// <summary>How much the screen is faded to black, from 0 to 1; the fade object goes with its scene.</summary>
	public static float cameraFade => fadeObject ? fadeAmount : 0f;
	static float fadeAmount;
	static GameObject fadeObject;
	public static void CameraFadeAdd()
	{
		if (fadeObject) return;
		fadeObject = new GameObject("iTween Camera Fade");
		fadeAmount = 0;
	}
	public static void CameraFadeTo(Hashtable args)
	{
		CameraFadeAdd();
		float from = fadeAmount, to = F(args, "amount", 1);
		Launch(fadeObject, args, tw => k => fadeAmount = from + (to - from) * k);
	}
	public static void CameraFadeFrom(Hashtable args)
	{
		CameraFadeAdd();
		float from = F(args, "amount", 1);
		fadeAmount = from;
		Launch(fadeObject, args, tw => k => fadeAmount = from * (1 - k));
	}
}

/// <summary>One tween set up on its object by the host (the method's name and its arguments), played on Start or on Play.</summary>
public class iTweenEvent : MonoBehaviour
{
	public string tweenName = "";
	public string type = "MoveTo";
	public Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);
	public bool playAutomatically = true;

	void Start() { if (playAutomatically) Play(); }

	public void Play()
	{
		Hashtable args = iTween.Hash("name", tweenName);
		foreach (DictionaryEntry e in values) args[e.Key] = e.Value;
		typeof(iTween).GetMethod(type, new[] { typeof(GameObject), typeof(Hashtable) }).Invoke(null, new object[] { gameObject, args });
	}
	public void Stop() => iTween.StopByName(gameObject, tweenName);
}

public class iTweenPath : MonoBehaviour
{
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();
	public int nodeCount => nodes.Count;
}
