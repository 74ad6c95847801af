using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Marks a method that a Signal may call.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class SignalAttribute : Attribute {
}

/// <summary>
/// A serialized list of targets; Invoke calls each target's [Signal] method of that name on its object.
/// </summary>
[Serializable]
public class Signal {

	[Serializable]
	public class Target {
		public GameObject gameObject;
		public string method;
	}

	public List<Target> targets = new List<Target>();

	public void Invoke() {
		foreach (Target target in targets) {
			if (target.gameObject == null) {
				continue;
			}

			foreach (MonoBehaviour behaviour in target.gameObject.GetComponents<MonoBehaviour>()) {
				for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
					MethodInfo info = type.GetMethod(target.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (info != null && info.IsDefined(typeof(SignalAttribute), true)) {
						info.Invoke(behaviour, null);
						break;
					}
				}
			}
		}
	}
}
