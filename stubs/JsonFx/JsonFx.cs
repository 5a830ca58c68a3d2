// Stand-in for JsonFx: JsonReader and JsonWriter, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public static class JsonReader
	{
		public static T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static object Deserialize(string json)
		{
			return JsonConvert.DeserializeObject(json);
		}
	}

	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
