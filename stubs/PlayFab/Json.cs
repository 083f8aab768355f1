// PlayFab SDK stand-in: PlayFab.Json (JsonWrapper, the POCO serializer strategy), handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
	/// <summary>Turns a parsed JSON value (string, long, double, bool, null, IDictionary&lt;string, object&gt;, IList&lt;object&gt;) into an object of the given type.</summary>
	public interface IJsonSerializerStrategy
	{
		object DeserializeObject(object value, Type type);
	}

	/// <summary>
	/// Fills public fields and settable properties by their exact names; enums by name; each nested value
	/// goes back through DeserializeObject, so a subclass sees every value.
	/// </summary>
	public class PocoJsonSerializerStrategy : IJsonSerializerStrategy
	{
		public virtual object DeserializeObject(object value, Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			if (value == null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type == typeof(object) || type.IsInstanceOfType(value) && !(value is IDictionary<string, object>) && !(value is IList<object>))
				return value;

			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return DeserializeObject(value, underlying);

			var str = value as string;
			if (type.IsEnum)
				return str != null ? Enum.Parse(type, str) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (type == typeof(Guid))
				return new Guid(str);
			if (type == typeof(DateTime))
				return DateTime.Parse(str, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			if (type == typeof(DateTimeOffset))
				return DateTimeOffset.Parse(str, CultureInfo.InvariantCulture);
			if (type == typeof(TimeSpan))
				return TimeSpan.Parse(str);
			if (type.IsPrimitive || type == typeof(decimal) || type == typeof(string))
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

			var list = value as IList<object>;
			if (list != null)
			{
				if (type.IsArray)
				{
					var array = Array.CreateInstance(type.GetElementType(), list.Count);
					for (int i = 0; i < list.Count; i++)
						array.SetValue(DeserializeObject(list[i], type.GetElementType()), i);
					return array;
				}
				var itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				var target = (IList) Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type);
				foreach (var item in list)
					target.Add(DeserializeObject(item, itemType));
				return target;
			}

			var obj = value as IDictionary<string, object>;
			if (obj == null)
				throw new FormatException(string.Format("Cannot convert [{0}] to [{1}]", value, type));

			if (typeof(IDictionary).IsAssignableFrom(type) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
			{
				var args = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
				var dict = (IDictionary) Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type);
				foreach (var kv in obj)
					dict[DeserializeObject(kv.Key, args[0])] = DeserializeObject(kv.Value, args[1]);
				return dict;
			}

			var instance = Activator.CreateInstance(type);
			foreach (var kv in obj)
			{
				var field = type.GetField(kv.Key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null && !field.IsInitOnly)
				{
					field.SetValue(instance, DeserializeObject(kv.Value, field.FieldType));
					continue;
				}
				var property = type.GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance);
				if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
					property.SetValue(instance, DeserializeObject(kv.Value, property.PropertyType), null);
			}
			return instance;
		}
	}

	/// <summary>The SDK's JSON entry point: static calls with default settings, and Instance for a given strategy.</summary>
	public class JsonWrapper
	{
		public static readonly JsonWrapper Instance = new JsonWrapper();

		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			Converters = { new StringEnumConverter() },
			NullValueHandling = NullValueHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
		};

		public static T DeserializeObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, Settings);
		}

		/// <summary>Parses the text and hands every value to the strategy.</summary>
		public T DeserializeObject<T>(string json, IJsonSerializerStrategy strategy)
		{
			return (T) strategy.DeserializeObject(ToPlain(Parse(json)), typeof(T));
		}

		/// <summary>Dates stay strings, as the SDK's parser leaves them.</summary>
		static JToken Parse(string json)
		{
			using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
				return JToken.ReadFrom(reader);
		}

		/// <summary>Plain values of a parsed token: objects as dictionaries, arrays as lists, numbers as long or double.</summary>
		static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
			case JTokenType.Object:
				var obj = new Dictionary<string, object>();
				foreach (var property in (JObject) token)
					obj[property.Key] = ToPlain(property.Value);
				return obj;
			case JTokenType.Array:
				var list = new List<object>();
				foreach (var item in (JArray) token)
					list.Add(ToPlain(item));
				return list;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return ((JValue) token).Value;
			}
		}
	}
}

namespace PlayFab
{
	/// <summary>Type information as the SDK's reflection helpers give it (net35 has no TypeInfo).</summary>
	public static class ReflectionExtensions
	{
		public static Type GetTypeInfo(this Type type)
		{
			return type;
		}
	}
}
