// Stand-in for the Parse SDK: the client settings and the local store that replaces the Parse server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// Client settings. The server is a folder of JSON files (one per class) that the host or a test sets.
	/// </summary>
	public static class ParseClient
	{
		static string storeFolder = Path.Combine(Path.GetTempPath(), "ParseStore");

		/// <summary>Folder that holds the objects, the files and the current user.</summary>
		public static string StoreFolder
		{
			get { return storeFolder; }
			set
			{
				lock (ParseStore.Lock)
				{
					storeFolder = value;
					ParseStore.Reset();
				}
			}
		}

		/// <summary>
		/// Both arguments are ignored here and nothing is set up; the Parse SDK keeps the
		/// application id and .NET key and sends them with every request to the server.
		/// </summary>
		public static void Initialize(string applicationId, string dotnetKey)
		{
		}
	}

	/// <summary>
	/// The records of the local store: class name -> object id -> record (fields encoded as JSON, plus
	/// createdAt/updatedAt). Every access holds Lock.
	/// </summary>
	internal static class ParseStore
	{
		internal static readonly object Lock = new object();
		internal const string UserClass = "_User";

		static readonly Dictionary<string, JObject> classes = new Dictionary<string, JObject>();
		static readonly Random random = new Random();
		const string idChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

		/// <summary>Fields of a record that are not user fields.</summary>
		internal static readonly HashSet<string> HiddenKeys = new HashSet<string> { "objectId", "createdAt", "updatedAt", "password", "sessionToken" };

		internal static void Reset()
		{
			classes.Clear();
			ParseUser.ResetCurrentUser();
		}

		static string Folder
		{
			get
			{
				Directory.CreateDirectory(ParseClient.StoreFolder);
				return ParseClient.StoreFolder;
			}
		}

		static string ClassFile(string className)
		{
			return Path.Combine(Folder, className + ".json");
		}

		internal static JObject Class(string className)
		{
			JObject records;
			if (!classes.TryGetValue(className, out records))
			{
				string file = ClassFile(className);
				records = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
				classes[className] = records;
			}
			return records;
		}

		internal static void WriteClass(string className)
		{
			File.WriteAllText(ClassFile(className), Class(className).ToString(Formatting.Indented));
		}

		internal static JObject Get(string className, string objectId)
		{
			if (string.IsNullOrEmpty(className) || objectId == null)
			{
				return null;
			}
			return Class(className)[objectId] as JObject;
		}

		internal static string NewId(string className)
		{
			JObject records = Class(className);
			while (true)
			{
				var sb = new StringBuilder();
				lock (random)
				{
					for (int i = 0; i < 10; i++)
					{
						sb.Append(idChars[random.Next(idChars.Length)]);
					}
				}
				if (records[sb.ToString()] == null)
				{
					return sb.ToString();
				}
			}
		}

		internal static string FilesFolder
		{
			get
			{
				string folder = Path.Combine(Folder, "files");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		internal static string CurrentUserFile
		{
			get { return Path.Combine(Folder, "_currentUser.json"); }
		}

		internal static string HashPassword(string password)
		{
			using (var sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
			}
		}

		internal static string NewSessionToken()
		{
			return "r:" + Guid.NewGuid().ToString("N");
		}

		internal static string FormatDate(DateTime date)
		{
			// This stub writes seven fractional digits of seconds; the Parse SDK and server
			// exchange ISO dates with milliseconds, three digits, as in yyyy-MM-ddTHH:mm:ss.fffZ.
			return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'");
		}

		internal static DateTime ParseDate(string text)
		{
			return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
		}

		/// <summary>A record's date field (createdAt, updatedAt), or null.</summary>
		internal static DateTime? RecordDate(JObject record, string key)
		{
			var token = record[key];
			if (token == null || token.Type == JTokenType.Null)
			{
				return null;
			}
			return ParseDate((string)token);
		}

		/// <summary>A value as it is kept in a record.</summary>
		internal static JToken Encode(object value)
		{
			if (value == null)
			{
				return JValue.CreateNull();
			}
			if (value is string || value is bool || value is char)
			{
				return new JValue(value);
			}
			if (value is DateTime)
			{
				return new JObject { ["__type"] = "Date", ["iso"] = FormatDate((DateTime)value) };
			}
			if (value is Enum)
			{
				return new JValue(Convert.ToInt64(value));
			}
			if (value is IConvertible && value.GetType().IsPrimitive || value is decimal)
			{
				return new JValue(value);
			}
			if (value is ParseObject)
			{
				var obj = (ParseObject)value;
				return new JObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
			}
			if (value is ParseFile)
			{
				var file = (ParseFile)value;
				return new JObject { ["__type"] = "File", ["name"] = file.Name, ["url"] = file.Url == null ? null : file.Url.AbsoluteUri };
			}
			if (value is ParseRelationBase)
			{
				var relation = (ParseRelationBase)value;
				return new JObject { ["__type"] = "Relation", ["className"] = relation.TargetClassName, ["objectIds"] = new JArray() };
			}
			if (value is IDictionary)
			{
				var result = new JObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					result[entry.Key.ToString()] = Encode(entry.Value);
				}
				return result;
			}
			if (value is IDictionary<string, object>)
			{
				var result = new JObject();
				foreach (var entry in (IDictionary<string, object>)value)
				{
					result[entry.Key] = Encode(entry.Value);
				}
				return result;
			}
			if (value is IEnumerable)
			{
				var result = new JArray();
				foreach (object item in (IEnumerable)value)
				{
					result.Add(Encode(item));
				}
				return result;
			}
			return JToken.FromObject(value);
		}

		/// <summary>A record's value as the SDK hands it out (pointers become objects without data).</summary>
		internal static object Decode(JToken token)
		{
			if (token == null)
			{
				return null;
			}
			switch (token.Type)
			{
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.Object:
					var obj = (JObject)token;
					string type = (string)obj["__type"];
					if (type == "Date")
					{
						return ParseDate((string)obj["iso"]);
					}
					if (type == "Pointer")
					{
						return ParseObject.CreateWithoutData((string)obj["className"], (string)obj["objectId"]);
					}
					if (type == "File")
					{
						string url = (string)obj["url"];
						return new ParseFile((string)obj["name"], url == null ? null : new Uri(url));
					}
					var dict = new Dictionary<string, object>();
					foreach (var property in obj.Properties())
					{
						dict[property.Name] = Decode(property.Value);
					}
					return dict;
				case JTokenType.Array:
					return ((JArray)token).Select(Decode).ToList();
				case JTokenType.Date:
					return ((DateTime)token).ToUniversalTime();
				default:
					return ((JValue)token).Value;
			}
		}

		/// <summary>Object ids kept in a relation field of a record.</summary>
		internal static List<string> RelationIds(JObject record, string key, out string className)
		{
			className = null;
			var relation = record == null ? null : record[key] as JObject;
			if (relation == null || (string)relation["__type"] != "Relation")
			{
				return new List<string>();
			}
			className = (string)relation["className"];
			var ids = relation["objectIds"] as JArray;
			return ids == null ? new List<string>() : ids.Select(t => (string)t).ToList();
		}

		/// <summary>Converts a decoded value to the type a caller asks for; false when it can't.</summary>
		internal static bool TryConvert<T>(object value, out T result)
		{
			result = default(T);
			if (value is T)
			{
				result = (T)value;
				return true;
			}
			Type target = typeof(T);
			Type underlying = Nullable.GetUnderlyingType(target) ?? target;
			if (value == null)
			{
				return !target.IsValueType || Nullable.GetUnderlyingType(target) != null;
			}
			try
			{
				if (underlying.IsEnum)
				{
					result = (T)Enum.ToObject(underlying, Convert.ToInt64(value));
					return true;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying) && underlying != typeof(string))
				{
					result = (T)Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
				if (underlying == typeof(string))
				{
					return false;
				}
				if (value is IList && target.IsGenericType && target.GetGenericArguments().Length == 1)
				{
					Type element = target.GetGenericArguments()[0];
					var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
					var convert = typeof(ParseStore).GetMethod("ConvertOrThrow", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(element);
					foreach (object item in (IList)value)
					{
						list.Add(convert.Invoke(null, new object[] { item }));
					}
					if (target.IsAssignableFrom(list.GetType()))
					{
						result = (T)list;
						return true;
					}
				}
				if (value is IEnumerable || value is IDictionary<string, object>)
				{
					result = Encode(value).ToObject<T>();
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		static T ConvertOrThrow<T>(object value)
		{
			T result;
			if (!TryConvert(value, out result))
			{
				throw new InvalidCastException("Cannot convert " + value + " to " + typeof(T).Name);
			}
			return result;
		}
	}
}
