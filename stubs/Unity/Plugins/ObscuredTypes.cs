// Stand-in for the anti-cheat plug-in's obscured types (namespace CodeStage.AntiCheat.ObscuredTypes):
// ObscuredInt, ObscuredFloat and ObscuredBool keep their value XOR'ed with a key in memory, and
// ObscuredPrefs keeps values in PlayerPrefs together with a check, so that a value edited outside
// the game is caught (onAlterationDetected) and read as the default.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		static int cryptoKey = 0x5A3C96E1;

		// Each value keeps the key it was hidden with, so a new key leaves older values readable.
		readonly int key;
		readonly int hidden;

		ObscuredInt(int value)
		{
			key = cryptoKey;
			hidden = value ^ key;
		}

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

		int Value { get { return hidden ^ key; } }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Value; }
		public static ObscuredInt operator ++(ObscuredInt value) { return new ObscuredInt(value.Value + 1); }
		public static ObscuredInt operator --(ObscuredInt value) { return new ObscuredInt(value.Value - 1); }

		public bool Equals(ObscuredInt other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredInt o && Equals(o); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format) { return Value.ToString(format); }
	}

	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		static int cryptoKey = 0x2F61B7C5;

		readonly int key;
		readonly int hidden;

		ObscuredFloat(float value)
		{
			key = cryptoKey;
			hidden = BitConverter.SingleToInt32Bits(value) ^ key;
		}

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

		float Value { get { return BitConverter.Int32BitsToSingle(hidden ^ key); } }

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.Value; }
		public static ObscuredFloat operator ++(ObscuredFloat value) { return new ObscuredFloat(value.Value + 1f); }
		public static ObscuredFloat operator --(ObscuredFloat value) { return new ObscuredFloat(value.Value - 1f); }

		public bool Equals(ObscuredFloat other) { return Value.Equals(other.Value); }
		public override bool Equals(object obj) { return obj is ObscuredFloat o && Equals(o); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		public string ToString(string format) { return Value.ToString(format); }
	}

	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		static byte cryptoKey = 0xA7;

		readonly byte key;
		readonly byte hidden;

		ObscuredBool(bool value)
		{
			key = cryptoKey;
			hidden = (byte)((value ? 1 : 0) ^ key);
		}

		public static void SetNewCryptoKey(byte newKey) { cryptoKey = newKey; }

		bool Value { get { return (hidden ^ key) != 0; } }

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.Value; }

		public bool Equals(ObscuredBool other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredBool o && Equals(o); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
	}

	/// <summary>
	/// Each value is kept in PlayerPrefs under its own key as "type:payload:check": the payload is
	/// the value's text XOR'ed with a key and base64-coded, the check a hash of key name, type and
	/// payload with a secret. A value whose check fails is reported and read as the default.
	/// </summary>
	public static class ObscuredPrefs
	{
		public static Action onAlterationDetected;

		const string Secret = "obscured-prefs-check";
		static readonly byte[] xorKey = Encoding.UTF8.GetBytes("ObscuredPrefsKey");
		static bool ready;

		public static void InitPrefs()
		{
			ready = true;
		}

		public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
		public static void Save() { PlayerPrefs.Save(); }

		public static void SetInt(string key, int value) { Write(key, "i", value.ToString(CultureInfo.InvariantCulture)); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			string text = Read(key, "i");
			int value;
			return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static void SetFloat(string key, float value) { Write(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			string text = Read(key, "f");
			float value;
			return text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static void SetBool(string key, bool value) { Write(key, "b", value ? "1" : "0"); }
		public static bool GetBool(string key, bool defaultValue = false)
		{
			string text = Read(key, "b");
			return text != null ? text == "1" : defaultValue;
		}

		public static void SetString(string key, string value) { Write(key, "s", value ?? string.Empty); }
		public static string GetString(string key, string defaultValue = "")
		{
			return Read(key, "s") ?? defaultValue;
		}

		static void Write(string key, string type, string value)
		{
			if (!ready) InitPrefs();
			string payload = Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value)));
			PlayerPrefs.SetString(key, type + ":" + payload + ":" + Check(key, type, payload));
		}

		/// <summary>The stored text, or null when the key is absent, of another type or altered.</summary>
		static string Read(string key, string type)
		{
			if (!ready) InitPrefs();
			if (!PlayerPrefs.HasKey(key)) return null;
			string[] parts = PlayerPrefs.GetString(key, string.Empty).Split(':');
			if (parts.Length == 3 && parts[2] == Check(key, parts[0], parts[1]))
			{
				if (parts[0] != type) return null;
				try
				{
					return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(parts[1])));
				}
				catch (FormatException)
				{
				}
			}
			if (onAlterationDetected != null) onAlterationDetected();
			return null;
		}

		static byte[] Xor(byte[] data)
		{
			for (int i = 0; i < data.Length; i++) data[i] ^= xorKey[i % xorKey.Length];
			return data;
		}

		static string Check(string key, string type, string payload)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Secret + "|" + key + "|" + type + "|" + payload));
			return Convert.ToHexString(hash, 0, 8);
		}
	}
}
