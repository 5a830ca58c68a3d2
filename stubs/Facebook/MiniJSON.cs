// Stand-in for Facebook.MiniJSON: Json.Serialize/Deserialize into plain lists and dictionaries (over Newtonsoft.Json).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>JSON text as Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				return Plain(JToken.Parse(json));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		static object Plain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Array:
					return token.Select(Plain).ToList();
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
					{
						dict[property.Name] = Plain(property.Value);
					}
					return dict;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
