// Stand-in for the Unity engine's PlayerPrefs: int, float and string values by key, kept in a JSON
// file the host names (PlayerPrefs.FilePath), so a later run starts where the last one stopped.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		/// <summary>Host setting: the file; read on first use, written by Save and EngineHost.Shutdown. Null keeps prefs in memory.</summary>
		public static string FilePath;

		// Each value is stored as [type, text]: type "int", "float" or "string".
		static SortedDictionary<string, string[]> values;

		static SortedDictionary<string, string[]> Values
		{
			get
			{
				if (values == null)
				{
					values = new SortedDictionary<string, string[]>();
					if (!string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
					{
						var loaded = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
						if (loaded != null)
							foreach (var entry in loaded)
								if (entry.Value != null && entry.Value.Length == 2)
									values[entry.Key] = entry.Value;
					}
				}
				return values;
			}
		}

		/// <summary>The stored text when the key holds a value of that type (as Unity, another type reads as missing).</summary>
		static string Get(string key, string type)
		{
			return Values.TryGetValue(key, out string[] v) && v[0] == type ? v[1] : null;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string s = Get(key, "int");
			return s == null ? defaultValue : int.Parse(s, CultureInfo.InvariantCulture);
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = new[] { "int", value.ToString(CultureInfo.InvariantCulture) };
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			string s = Get(key, "float");
			return s == null ? defaultValue : float.Parse(s, CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = new[] { "float", value.ToString("R", CultureInfo.InvariantCulture) };
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Get(key, "string") ?? defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = new[] { "string", value ?? "" };
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		/// <summary>Writes the file (nothing to write before the first use).</summary>
		public static void Save()
		{
			if (values == null || string.IsNullOrEmpty(FilePath))
				return;
			string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
			Directory.CreateDirectory(dir);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
		}

		/// <summary>Drops the values read so far (unsaved changes too); the next use reads the file again.</summary>
		internal static void Forget()
		{
			values = null;
		}
	}
}
