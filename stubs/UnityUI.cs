// Stand-in for Unity's UI (UnityEngine.UI Text, Image, Button and ColorBlock), UnityEngine.Events'
// UnityEvent and UnityEngine.EventSystems' EventSystem. Nothing is drawn: each keeps its state, and
// the host presses a button by invoking its onClick and reports when the pointer is over the UI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => listeners.Add(call);
		public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
	}

	public class Button : Behaviour
	{
		public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.gray };
		public bool interactable = true;
		public Events.UnityEvent onClick = new Events.UnityEvent();
		public Image image => GetComponent<Image>();
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		public static EventSystem current => Object.FindObjectsOfType<EventSystem>().LastOrDefault(e => e.enabled);
		// The host presses buttons by name and never puts a finger or the mouse on the UI.
		public bool IsPointerOverGameObject() => false;
		public bool IsPointerOverGameObject(int pointerId) => false;
	}
}
