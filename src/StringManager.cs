using UnityEngine;
using System;

/// <summary>
/// Texts in the player's language.
/// </summary>
public static class StringManager {

	public static string GetString(string key, bool translate) { throw new NotImplementedException("Filled by the menus issue (sharing in other languages)."); }
}
