// Stand-in for the localization plug-in (global Language): the game's texts come from the data
// files that ship with it, Languages/<CODE>.txt beside the program, one "KEY=text" a line ("\n" in
// a text is a line break, lines starting with # are comments). The current language's code is
// kept in PlayerPrefs ("EN" by default).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Language
{
	const string PrefsKey = "Language";
	const string DefaultCode = "EN";

	static string loadedCode;
	static Dictionary<string, string> texts = new Dictionary<string, string>();

	public static string CurrentLanguage()
	{
		return PlayerPrefs.GetString(PrefsKey, DefaultCode);
	}

	/// <summary>Makes code the current language (kept for the next runs). Labels already shown
	/// keep their text until they are localized again.</summary>
	public static void SwitchLanguage(string code)
	{
		if (string.IsNullOrEmpty(code)) return;
		PlayerPrefs.SetString(PrefsKey, code);
		PlayerPrefs.Save();
	}

	/// <summary>The text of key in the current language; a key the file lacks gives the key.</summary>
	public static string Get(string key)
	{
		if (key == null) return string.Empty;
		string code = CurrentLanguage();
		if (code != loadedCode) Load(code);
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}

	static void Load(string code)
	{
		loadedCode = code;
		texts = new Dictionary<string, string>();
		string path = Path.Combine(AppContext.BaseDirectory, "Languages", code + ".txt");
		if (!File.Exists(path))
		{
			// A language without a file falls back to English.
			Debug.LogError("Language: no texts for " + code + " at " + path);
			path = Path.Combine(AppContext.BaseDirectory, "Languages", DefaultCode + ".txt");
			if (!File.Exists(path)) return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			int eq = line.IndexOf('=');
			if (eq <= 0 || line.StartsWith("#")) continue;
			texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
		}
	}
}
