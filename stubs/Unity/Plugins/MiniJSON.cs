// Stand-in for the MiniJSON extension methods (global MiniJsonExtensions): JSON text to Hashtable
// and back. An object becomes a Hashtable, an array an ArrayList, a string a string, an integer a
// long, another number a double, true/false a bool, null null. A nested object's or array's
// ToString() gives its JSON text back (callers pass nested objects on as text).
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJsonExtensions
{
	// Strings are written with only the escapes JSON needs (quotes, backslash, control characters).
	static readonly JsonSerializerOptions stringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	/// <summary>The JSON object in json, or null when json is empty, invalid or not an object.</summary>
	public static Hashtable hashtableFromJson(this string json)
	{
		if (string.IsNullOrEmpty(json)) return null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return doc.RootElement.ValueKind == JsonValueKind.Object ? (Hashtable)Convert(doc.RootElement) : null;
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string toJson(this Hashtable obj)
	{
		StringBuilder sb = new StringBuilder();
		Write(sb, obj);
		return sb.ToString();
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				JsonHashtable table = new JsonHashtable();
				foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Convert(p.Value);
				return table;
			case JsonValueKind.Array:
				JsonArrayList list = new JsonArrayList();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l)) return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	static void Write(StringBuilder sb, object value)
	{
		if (value == null)
		{
			sb.Append("null");
		}
		else if (value is string s)
		{
			sb.Append(JsonSerializer.Serialize(s, stringOptions));
		}
		else if (value is bool b)
		{
			sb.Append(b ? "true" : "false");
		}
		else if (value is IDictionary dict)
		{
			sb.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in dict)
			{
				if (!first) sb.Append(',');
				first = false;
				sb.Append(JsonSerializer.Serialize(entry.Key.ToString(), stringOptions));
				sb.Append(':');
				Write(sb, entry.Value);
			}
			sb.Append('}');
		}
		else if (value is IList list)
		{
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				Write(sb, list[i]);
			}
			sb.Append(']');
		}
		else if (value is float f)
		{
			sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
		}
		else if (value is double d)
		{
			sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
		}
		else if (value is IConvertible c && value.GetType().IsPrimitive)
		{
			sb.Append(c.ToString(CultureInfo.InvariantCulture));
		}
		else if (value is decimal m)
		{
			sb.Append(m.ToString(CultureInfo.InvariantCulture));
		}
		else
		{
			sb.Append(JsonSerializer.Serialize(value.ToString(), stringOptions));
		}
	}

	/// <summary>A parsed object; its text is its JSON.</summary>
	class JsonHashtable : Hashtable
	{
		public override string ToString()
		{
			return this.toJson();
		}
	}

	/// <summary>A parsed array; its text is its JSON.</summary>
	class JsonArrayList : ArrayList
	{
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, this);
			return sb.ToString();
		}
	}
}
