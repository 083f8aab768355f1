// MiniJSON stand-in: WelveFen.MiniJSON.Json, handing on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	/// <summary>Parses to plain objects (Dictionary, List, long, double, string, bool, null) and writes any object.</summary>
	internal static class JsonBridge
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			return ToPlain(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in ((JObject)token).Properties()) dict[p.Name] = ToPlain(p.Value);
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token) list.Add(ToPlain(item));
					return list;
				case JTokenType.Integer: return token.Value<long>();
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Boolean: return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined: return null;
				default: return token.ToString();
			}
		}
	}
}

namespace WelveFen.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) { return global::MiniJSON.JsonBridge.Deserialize(json); }
		public static string Serialize(object obj) { return global::MiniJSON.JsonBridge.Serialize(obj); }
	}
}
