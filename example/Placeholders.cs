// Fills the art and UI references that a scene file would set with blank placeholder objects.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Placeholders
{
	/// <summary>
	/// Every serialized reference of the component that is still empty gets a blank object named
	/// after the field: a child with that component, a blank sprite or a silent clip. A field whose
	/// name ends in Prefab gets a prefab asset.
	/// </summary>
	public static void Fill(Component owner, int depth = 0)
	{
		for (Type type = owner.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
		{
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				if (f.IsDefined(typeof(HideInInspector)) || f.IsInitOnly) continue;
				object value = f.GetValue(owner);
				if (f.FieldType.IsArray && value is Array a && a.Length == 0 && (f.FieldType.GetElementType() == typeof(AudioClip) || f.FieldType.GetElementType() == typeof(Sprite)))
				{
					Array one = Array.CreateInstance(f.FieldType.GetElementType(), 1);
					one.SetValue(Blank(f.FieldType.GetElementType(), f.Name, owner, depth), 0);
					f.SetValue(owner, one);
				}
				else if (value == null || (value is UnityEngine.Object u && !u))
				{
					object blank = Blank(f.FieldType, f.Name, owner, depth);
					if (blank != null) f.SetValue(owner, blank);
				}
			}
		}
	}

	static object Blank(Type type, string name, Component owner, int depth)
	{
		if (type == typeof(Sprite)) return new Sprite(1, 1);
		if (type == typeof(AudioClip)) return new AudioClip(name, 1);
		if (type != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)) return null;

		GameObject go = name.EndsWith("Prefab") ? Host.NewAsset(name) : new GameObject(name);
		if (!name.EndsWith("Prefab")) go.transform.SetParent(owner.transform, false);
		if (type == typeof(GameObject)) return go;

		bool ui = type.Namespace == "UnityEngine.UI" || type == typeof(CanvasGroup) || type == typeof(RectTransform);
		if (ui)
		{
			go.AddComponent<RectTransform>();
			go.AddComponent<CanvasGroup>();
		}
		if (type == typeof(Button)) go.AddComponent<Image>();
		Component c = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
		if (c is SpriteRenderer sr) sr.sprite = new Sprite(1, 1);
		if (c is MonoBehaviour && type.Assembly != typeof(Component).Assembly)
		{
			go.AddComponent<AudioSource>();
			if (depth < 2) Fill(c, depth + 1);
		}
		return c;
	}

	static Component GetComponent(this GameObject go, Type type) => go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
}
