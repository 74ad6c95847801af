// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject, coroutines and the serializer's copy rules of
// Instantiate). Lifetimes, messages and coroutines are driven by Host, which plays the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// HeaderAttribute and RangeAttribute here drop their constructor arguments, unlike Unity,
	/// where the header text and the min and max stay readable on the attribute, and every
	/// attribute in this file carries no behaviour of its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)] public class SelectionBaseAttribute : Attribute { }
	public class UnityException : Exception { }

	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string m_Name = "";
		public string name { get => m_Name; set => m_Name = value; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		public static T Instantiate<T>(T original) where T : Object => Serializer.Instantiate(original, null, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Serializer.Instantiate(original, position, rotation, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Serializer.Instantiate(original, null, null, parent);

		public static void Destroy(Object obj, float t = 0f) { if (obj) Host.QueueDestroy(obj, Time.time + t); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keepOnLoad = true;
		}
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Host.Live())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T g) found.Add(g);
				foreach (Component c in go.components) if (c is T t && !c.destroyed) found.Add(t);
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfFlag = true;
		[NonSerialized] internal bool isAsset;
		[NonSerialized] internal bool keepOnLoad;
		[NonSerialized] internal Transform m_Transform;
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, where setting a tag that is
		/// not defined in the project throws.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			Attach(m_Transform);
			Host.Register(this);
		}
		internal GameObject(string name, bool asset) { this.name = name; isAsset = asset; }

		internal void Attach(Component c) { c.m_GameObject = this; components.Add(c); }
		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy => !destroyed && activeSelfFlag && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			var before = Host.BehavioursIn(this).Where(b => b.isActiveAndEnabled).ToList();
			bool wasActive = activeInHierarchy;
			activeSelfFlag = value;
			if (wasActive && !value)
			{
				foreach (Behaviour b in before) Host.Send(b, "OnDisable");
				foreach (MonoBehaviour m in Host.BehavioursIn(this).OfType<MonoBehaviour>()) m.StopAllCoroutines();
			}
			else if (!wasActive && activeInHierarchy) Host.Wake(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) || type == typeof(Transform))
			{
				if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.ReplaceWith(new RectTransform());
				return m_Transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Serializer.FillEmptyFields(c);
			Attach(c);
			if (!isAsset && !Host.building && activeInHierarchy) Host.Awaken(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, list, includeInactive);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.isAsset) return;
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children) Collect(child.gameObject, list, includeInactive);
		}

		/// <summary>
		/// Only an exact name match is tried here, unlike Unity, where a name containing '/' is
		/// also walked as a hierarchy path.
		/// </summary>
		public static GameObject Find(string name) => Host.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		public new string name { get => m_GameObject.name; set => m_GameObject.name = value; }
		public string tag => m_GameObject.tag;
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public override string ToString() => m_GameObject?.name ?? "";
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool awakened;
		[NonSerialized] internal bool started;
		bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				bool live = awakened && !destroyed && gameObject.activeInHierarchy;
				m_Enabled = value;
				if (live) Host.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => m_Enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Host.coroutines.Add(c);
			c.Advance();
			return c;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Host.coroutines) if (c.owner == this && c.root == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in Host.coroutines) if (c.owner == this) c.done = true; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			var so = (T)Activator.CreateInstance(typeof(T), true);
			Serializer.FillEmptyFields(so);
			return so;
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int yieldFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

		// Runs the routine up to its next yield, going into nested enumerators.
		internal void Advance()
		{
			while (!done && stack.Count > 0)
			{
				bool moved;
				try { moved = stack.Peek().MoveNext(); }
				catch (Exception e) { Host.Report(e); done = true; return; }
				if (!moved) { stack.Pop(); continue; }
				object current = stack.Peek().Current;
				if (current is IEnumerator nested) { stack.Push(nested); continue; }
				waitingOn = current;
				yieldFrame = Time.frameCount;
				if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
			done = true;
		}

		internal bool Ready(bool endOfFrame)
		{
			if (waitingOn is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (waitingOn is Coroutine inner) return inner.done;
			if (Time.frameCount <= yieldFrame) return false;
			if (waitingOn is WaitForSeconds) return Time.time >= resumeAt;
			return true;
		}
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 m_LocalPosition;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			m_Parent?.children.Remove(this);
			m_Parent = newParent;
			newParent?.children.Add(this);
			if (newParent != null && newParent.gameObject.isAsset) Host.MakeAsset(gameObject);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
			}
		}
		public Transform root => m_Parent == null ? this : m_Parent.root;
		public int childCount => children.Count;
		/// <summary>
		/// An index out of range raises the List's ArgumentOutOfRangeException in this stub, unlike
		/// Unity, which throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int i) => children[i];
		/// <summary>
		/// Only direct children are searched by exact name here, unlike Unity, where a
		/// '/'-separated path is followed down through descendants.
		/// </summary>
		public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

		internal void ReplaceWith(Transform t)
		{
			t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
			t.m_Parent = m_Parent; t.children = children;
			if (m_Parent != null) m_Parent.children[m_Parent.children.IndexOf(this)] = t;
			foreach (Transform c in children) c.m_Parent = t;
			GameObject go = gameObject;
			go.components[go.components.IndexOf(this)] = t;
			t.m_GameObject = go;
			go.m_Transform = t;
			destroyed = true;
		}
	}

	public class RectTransform : Transform
	{
		Vector2 m_AnchoredPosition;
		Vector2 m_SizeDelta = new Vector2(100, 100);
		/// <summary>
		/// This writes the value straight into localPosition, unlike Unity, where anchoredPosition
		/// is measured from the anchors.
		/// </summary>
		public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		/// <summary>
		/// The rect is always centred on the origin here, as for a pivot of (0.5, 0.5), unlike
		/// Unity, where the RectTransform's pivot moves the rect.
		/// </summary>
		public Rect rect => new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y);
		public void GetWorldCorners(Vector3[] corners)
		{
			Vector2 h = m_SizeDelta * 0.5f;
			corners[0] = TransformPoint(new Vector3(-h.x, -h.y));
			corners[1] = TransformPoint(new Vector3(-h.x, h.y));
			corners[2] = TransformPoint(new Vector3(h.x, h.y));
			corners[3] = TransformPoint(new Vector3(h.x, -h.y));
		}
	}

	// Instantiate as Unity's serializer does it, and the empty values it gives new components.
	static class Serializer
	{
		static readonly Assembly engine = typeof(Serializer).Assembly;

		internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
		{
			if (original is ScriptableObject so)
			{
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				CopyFields(so, copy, new Dictionary<object, object>(), 0);
				copy.name = so.name + "(Clone)";
				return (T)(object)copy;
			}
			if (!(original is GameObject) && !(original is Component))
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>(), 0);
				copy.name = original.name;
				return (T)(object)copy;
			}
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			var map = new Dictionary<object, object>();
			GameObject clone = CloneTree(source, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
			clone.name = source.name + "(Clone)";
			if (parent != null) clone.transform.SetParent(parent, false);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			if (!Host.building && clone.activeInHierarchy) Host.Wake(clone);
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name) { activeSelfFlag = source.activeSelfFlag, tag = source.tag };
			map[source] = go;
			if (source.transform is RectTransform) go.transform.ReplaceWith(new RectTransform());
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(nc);
				map[c] = nc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.m_Parent = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					if (t.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
				}
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth, from.GetType().Assembly == engine));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth, bool engineOwned)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object u) return map.TryGetValue(u, out object m) ? m : v;
			if (depth > 10) return null;
			Type t = v.GetType();
			if (t.IsValueType) return v;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, engineOwned), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) nl.Add(CopyValue(item, map, depth + 1, engineOwned));
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object n = New(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return engineOwned ? v : null;
		}

		// A null serialized list, array, string or [Serializable] field gets an empty value.
		internal static void FillEmptyFields(object o)
		{
			if (o.GetType().Assembly == engine) return;
			foreach (FieldInfo f in SerializedFields(o.GetType()))
			{
				if (f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				if (t == typeof(string)) f.SetValue(o, "");
				else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
				else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
					f.SetValue(o, New(t));
			}
		}

		// Unity's serializer makes a [Serializable] object even without a parameterless constructor.
		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
	}
}
