// Stand-in for Unity's player loop: the host side of the engine stand-in. The example (or a test)
// registers scene builders, marks prefab assets, feeds input and steps fixed frames of 1/60 s; this
// class sends the messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, the
// OnMouse ones), runs coroutines, destroys objects at the end of the frame and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static string pendingScene;
		internal static bool building;
		static GameObject hovered, pressed;

		/// <summary>Exceptions thrown by the game's messages and coroutines; Unity logs them and goes on.</summary>
		public static readonly List<Exception> exceptions = new List<Exception>();
		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested;

		/// <summary>Ends the run's objects, as quitting does, and forgets every scene and setting, as a new run of the player.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear(); coroutines.Clear(); destroyQueue.Clear(); sceneNames.Clear(); builders.Clear(); exceptions.Clear();
			pendingScene = null; building = false; quitRequested = false; hovered = pressed = null;
			SceneManager.active = new Scene("", -1);
			Time.Reset(); Input.Reset(); Random.InitState(0); Screen.width = 768; Screen.height = 1024; Screen.dpi = 132;
			PlayerPrefs.Reload();
		}

		/// <summary>The stand-in for a scene file: its builder makes the scene's objects.</summary>
		public static void RegisterScene(string name, Action builder) { if (!builders.ContainsKey(name)) sceneNames.Add(name); builders[name] = builder; }

		/// <summary>A new prefab asset: it gets no messages and is not found in the scene.</summary>
		public static GameObject NewAsset(string name)
		{
			var go = new GameObject(name, true);
			go.m_Transform = new Transform();
			go.Attach(go.m_Transform);
			return go;
		}
		internal static void MakeAsset(GameObject go)
		{
			go.isAsset = true;
			objects.Remove(go);
			foreach (Transform c in go.transform.children) MakeAsset(c.gameObject);
		}

		/// <summary>Loads a scene now, as the player does with its first scene.</summary>
		public static void LoadScene(string name) { pendingScene = name; EndOfFrameLoad(); }

		public static void RunFrames(int n) { for (int i = 0; i < n && !quitRequested; i++) Step(); }
		public static void RunSeconds(float seconds) => RunFrames(Mathf.Max(1, (int)Math.Ceiling(seconds / Time.Step - 1e-4)));

		/// <summary>One frame of the player loop.</summary>
		public static void Step()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (Behaviour b in Snapshot()) if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
			MouseEvents();
			foreach (Behaviour b in Snapshot()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
			RunCoroutines(false);
			foreach (Behaviour b in Snapshot()) if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
			RunCoroutines(true);
			foreach (var d in destroyQueue.ToList())
				if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			EndOfFrameLoad();
			coroutines.RemoveAll(c => c.done);
		}

		static void EndOfFrameLoad()
		{
			if (pendingScene == null) return;
			string name = pendingScene;
			pendingScene = null;
			if (!builders.TryGetValue(name, out Action build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded."); return; }
			foreach (GameObject go in objects.ToList()) if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
			SceneManager.active = new Scene(name, sceneNames.IndexOf(name));
			Time.timeSinceLevelLoad = 0;
			building = true;
			try { build(); }
			finally { building = false; }
			foreach (GameObject go in objects.ToList()) if (go.transform.parent == null && go.activeInHierarchy) Wake(go);
		}

		internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed).ToList();
		internal static void Register(GameObject go) => objects.Add(go);

		static List<Behaviour> Snapshot() => objects.Where(g => !g.destroyed).SelectMany(g => g.components).OfType<Behaviour>().ToList();
		internal static IEnumerable<Behaviour> BehavioursIn(GameObject go) =>
			go.components.OfType<Behaviour>().Concat(go.transform.children.ToList().SelectMany(c => BehavioursIn(c.gameObject))).ToList();

		/// <summary>Awake and OnEnable for every component of an object that has become active.</summary>
		internal static void Wake(GameObject go)
		{
			if (go.isAsset || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToList()) Awaken(c);
			foreach (Transform child in go.transform.children.ToList()) Wake(child.gameObject);
		}
		internal static void Awaken(Component c)
		{
			if (!(c is Behaviour b) || c.destroyed || !c.gameObject.activeInHierarchy) return;
			if (!b.awakened) { b.awakened = true; Send(b, "Awake"); }
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
		}

		/// <summary>Calls a message by name on a script, whatever its visibility; a Start that returns IEnumerator runs as a coroutine.</summary>
		internal static void Send(Component c, string message)
		{
			MethodInfo m = Find(c.GetType(), message);
			if (m == null) return;
			try
			{
				object r = m.Invoke(c, null);
				if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
		}
		static MethodInfo Find(Type type, string message)
		{
			if (messages.TryGetValue((type, message), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return messages[(type, message)] = m;
		}
		/// <summary>Logs an error that a script threw and goes on, as Unity does.</summary>
		public static void Report(Exception e)
		{
			exceptions.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done) continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (c.Ready(endOfFrame)) c.Advance();
			}
		}

		internal static void QueueDestroy(Object obj, float at) => destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToList()) DestroyComponent(c);
				go.transform.m_Parent?.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b && b.awakened)
			{
				if (b.isActiveAndEnabled) Send(b, "OnDisable");
				if (b is MonoBehaviour m) m.StopAllCoroutines();
				Send(b, "OnDestroy");
			}
			c.destroyed = true;
		}

		// OnMouseEnter, OnMouseOver, OnMouseExit, OnMouseDown, OnMouseUpAsButton for the object whose
		// Collider2D is under the mouse.
		static void MouseEvents()
		{
			Camera cam = Camera.main;
			GameObject over = null;
			if (cam && Input.mousePresent)
			{
				Vector2 p = cam.ScreenToWorldPoint(Input.mousePosition);
				over = objects.Where(g => !g.destroyed && g.activeInHierarchy)
					.SelectMany(g => g.components).OfType<Collider2D>().LastOrDefault(c => c.enabled && c.OverlapPoint(p))?.gameObject;
			}
			if (hovered && hovered != over) SendAll(hovered, "OnMouseExit");
			if (over && over != hovered) SendAll(over, "OnMouseEnter");
			hovered = over;
			if (over) SendAll(over, "OnMouseOver");
			if (Input.GetMouseButtonDown(0) && over) { pressed = over; SendAll(over, "OnMouseDown"); }
			if (Input.GetMouseButtonUp(0))
			{
				if (pressed && pressed == over) SendAll(over, "OnMouseUpAsButton");
				pressed = null;
			}
		}
		static void SendAll(GameObject go, string message)
		{
			foreach (Behaviour b in go.components.OfType<Behaviour>().ToList()) if (b.isActiveAndEnabled) Send(b, message);
		}
	}
}
