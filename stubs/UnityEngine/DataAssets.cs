// Engine stand-in: data assets (".asset" files: ScriptableObjects as plain JSON), read by reflection into the requested type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// A data asset is a JSON object whose keys are the public fields of the type Resources.Load asks
	/// for. Objects fill classes and string-keyed dictionaries, arrays fill lists and arrays, and a
	/// string given for an engine object (a Sprite, ...) makes a blank placeholder of that name.
	/// </summary>
	public static class DataAssets
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register()
		{
			EngineLoop.AssetLoaders[".asset"] = (file, type) => (Object)Read(File.ReadAllText(file), type);
		}

		/// <summary>Reads JSON text into a new value of the given type.</summary>
		static object Read(string json, Type type)
		{
			int position = 0;
			var value = Parse(json, ref position);
			SkipSpace(json, ref position);
			if (position != json.Length)
			{
				throw new FormatException("Unexpected text after the value at " + position);
			}
			return Convert(value, type);
		}

		static object Convert(object value, Type type)
		{
			if (value == null)
			{
				return null;
			}
			if (type == typeof(object))
			{
				return value;
			}
			var text = value as string;
			if (text != null && typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				var placeholder = (Object)Activator.CreateInstance(type, true);
				placeholder.name = text;
				return placeholder;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal))
			{
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			var list = value as List<object>;
			if (list != null)
			{
				if (type.IsArray)
				{
					var array = Array.CreateInstance(type.GetElementType(), list.Count);
					for (int i = 0; i < list.Count; i++)
					{
						array.SetValue(Convert(list[i], type.GetElementType()), i);
					}
					return array;
				}
				var items = (IList)Activator.CreateInstance(type);
				var itemType = type.GetGenericArguments()[0];
				foreach (var item in list)
				{
					items.Add(Convert(item, itemType));
				}
				return items;
			}
			var members = (Dictionary<string, object>)value;
			// Dictionaries with string keys are filled here, but Unity's serializer does not store
			// dictionary fields at all.
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				var dictionary = (IDictionary)Activator.CreateInstance(type);
				var valueType = type.GetGenericArguments()[1];
				foreach (var pair in members)
				{
					dictionary[pair.Key] = Convert(pair.Value, valueType);
				}
				return dictionary;
			}
			var result = typeof(ScriptableObject).IsAssignableFrom(type)
				? ScriptableObject.CreateInstance(type)
				: Activator.CreateInstance(type, true);
			foreach (var pair in members)
			{
				// Only public fields are set, and an unknown key throws. Unity differs on both: it
				// also fills private fields marked SerializeField, and it drops data for fields
				// the type no longer has.
				var field = type.GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				if (field == null)
				{
					throw new FormatException(string.Format("{0} has no field {1}", type.Name, pair.Key));
				}
				field.SetValue(result, Convert(pair.Value, field.FieldType));
			}
			return result;
		}

		// JSON to Dictionary<string, object>, List<object>, string, double, bool or null.
		static object Parse(string s, ref int p)
		{
			SkipSpace(s, ref p);
			if (p >= s.Length)
			{
				throw new FormatException("Unexpected end of data asset");
			}
			switch (s[p])
			{
				case '{':
					var members = new Dictionary<string, object>();
					p++;
					SkipSpace(s, ref p);
					if (s[p] == '}') { p++; return members; }
					while (true)
					{
						SkipSpace(s, ref p);
						var key = ParseString(s, ref p);
						SkipSpace(s, ref p);
						Expect(s, ref p, ':');
						members[key] = Parse(s, ref p);
						SkipSpace(s, ref p);
						if (s[p] == '}') { p++; return members; }
						Expect(s, ref p, ',');
					}
				case '[':
					var items = new List<object>();
					p++;
					SkipSpace(s, ref p);
					if (s[p] == ']') { p++; return items; }
					while (true)
					{
						items.Add(Parse(s, ref p));
						SkipSpace(s, ref p);
						if (s[p] == ']') { p++; return items; }
						Expect(s, ref p, ',');
					}
				case '"':
					return ParseString(s, ref p);
				default:
					var start = p;
					while (p < s.Length && "{}[],: \t\r\n".IndexOf(s[p]) < 0) p++;
					var word = s.Substring(start, p - start);
					if (word == "true") return true;
					if (word == "false") return false;
					if (word == "null") return null;
					return double.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
		}

		static string ParseString(string s, ref int p)
		{
			Expect(s, ref p, '"');
			var text = new StringBuilder();
			while (s[p] != '"')
			{
				var c = s[p++];
				if (c != '\\')
				{
					text.Append(c);
					continue;
				}
				c = s[p++];
				switch (c)
				{
					case 'n': text.Append('\n'); break;
					case 't': text.Append('\t'); break;
					case 'r': text.Append('\r'); break;
					case 'b': text.Append('\b'); break;
					case 'f': text.Append('\f'); break;
					case 'u': text.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber)); p += 4; break;
					default: text.Append(c); break;
				}
			}
			p++;
			return text.ToString();
		}

		static void Expect(string s, ref int p, char c)
		{
			if (p >= s.Length || s[p] != c)
			{
				throw new FormatException(string.Format("Expected '{0}' at {1} of data asset", c, p));
			}
			p++;
		}

		static void SkipSpace(string s, ref int p)
		{
			while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
		}
	}
}

namespace System.Runtime.CompilerServices
{
	// The compiler's marker for code that runs when the assembly loads; net35 does not declare it.
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	sealed class ModuleInitializerAttribute : Attribute { }
}
