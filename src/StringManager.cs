using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Texts in the player's language, from the table below.
/// </summary>
public static class StringManager {

	static readonly Dictionary<string, Dictionary<SystemLanguage, string>> STRINGS = new Dictionary<string, Dictionary<SystemLanguage, string>> {
		{ "cultivateWhatMatters", new Dictionary<SystemLanguage, string> {
			{ SystemLanguage.English, "Cultivate what matters." },
			{ SystemLanguage.French, "Cultivez ce qui compte." },
			{ SystemLanguage.German, "Kultiviere, was zählt." },
			{ SystemLanguage.Spanish, "Cultiva lo que importa." },
			{ SystemLanguage.Italian, "Coltiva ciò che conta." },
			{ SystemLanguage.Portuguese, "Cultive o que importa." },
			{ SystemLanguage.Dutch, "Cultiveer wat ertoe doet." },
		} },
	};

	/// <summary>
	/// The key's text in the system language; a language without it gets the English text when
	/// fallbackToEnglish, else the key.
	/// </summary>
	public static string GetString(string key, bool fallbackToEnglish) {
		Dictionary<SystemLanguage, string> texts;
		if (!STRINGS.TryGetValue(key, out texts)) {
			return key;
		}

		string text;
		if (texts.TryGetValue(Application.systemLanguage, out text)) {
			return text;
		}
		return fallbackToEnglish ? texts[SystemLanguage.English] : key;
	}
}
