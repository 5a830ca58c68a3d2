// Stand-in for the Parse SDK: ParseObject, a class-named bag of fields saved to the local store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// An object of a Parse class. Fields set locally are sent on save; pointers to other objects are
	/// kept by class and id; relations by id lists.
	/// </summary>
	public class ParseObject
	{
		readonly string className;
		internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		internal readonly HashSet<string> dirtyKeys = new HashSet<string>();
		internal readonly HashSet<string> removedKeys = new HashSet<string>();
		internal readonly Dictionary<string, RelationOps> relationOps = new Dictionary<string, RelationOps>();

		internal class RelationOps
		{
			public string TargetClassName;
			public List<ParseObject> Adds = new List<ParseObject>();
			public List<ParseObject> Removes = new List<ParseObject>();
		}

		public ParseObject(string className)
		{
			if (string.IsNullOrEmpty(className))
			{
				throw new ArgumentException("A class name is needed.");
			}
			this.className = className;
			IsDataAvailable = true;
		}

		public string ClassName
		{
			get { return className; }
		}

		public string ObjectId { get; set; }

		public DateTime? CreatedAt { get; internal set; }

		public DateTime? UpdatedAt { get; internal set; }

		/// <summary>False for an object known only by class and id (a pointer not fetched or included).</summary>
		public bool IsDataAvailable { get; internal set; }

		internal bool IsDirty
		{
			get { return ObjectId == null || dirtyKeys.Count > 0 || removedKeys.Count > 0 || relationOps.Count > 0; }
		}

		public ICollection<string> Keys
		{
			get { return fields.Keys.ToList(); }
		}

		public virtual object this[string key]
		{
			get
			{
				object value;
				if (!fields.TryGetValue(key, out value))
				{
					throw new KeyNotFoundException("The given key '" + key + "' was not present in the ParseObject.");
				}
				return value;
			}
			set
			{
				fields[key] = value;
				dirtyKeys.Add(key);
				removedKeys.Remove(key);
			}
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		public T Get<T>(string key)
		{
			object value = this[key];
			T result;
			if (!ParseStore.TryConvert(value, out result))
			{
				throw new InvalidCastException("The field '" + key + "' of " + className + " is not a " + typeof(T).Name + ".");
			}
			return result;
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			if (fields.TryGetValue(key, out value) && ParseStore.TryConvert(value, out result))
			{
				return true;
			}
			result = default(T);
			return false;
		}

		public void Remove(string key)
		{
			fields.Remove(key);
			dirtyKeys.Remove(key);
			removedKeys.Add(key);
		}

		public void Increment(string key)
		{
			Increment(key, 1);
		}

		public void Increment(string key, long amount)
		{
			object value;
			fields.TryGetValue(key, out value);
			this[key] = value is double || value is float ? Convert.ToDouble(value) + amount : (value == null ? 0 : Convert.ToInt64(value)) + amount;
		}

		public ParseRelation<T> GetRelation<T>(string key) where T : ParseObject
		{
			object value;
			string target = null;
			if (fields.TryGetValue(key, out value) && value is ParseRelationBase)
			{
				target = ((ParseRelationBase)value).TargetClassName;
			}
			RelationOps ops;
			if (target == null && relationOps.TryGetValue(key, out ops))
			{
				target = ops.TargetClassName;
			}
			if (target == null && typeof(T) == typeof(ParseUser))
			{
				target = ParseStore.UserClass;
			}
			var relation = new ParseRelation<T>(this, key, target);
			fields[key] = relation;
			return relation;
		}

		internal RelationOps OpsFor(string key)
		{
			RelationOps ops;
			if (!relationOps.TryGetValue(key, out ops))
			{
				ops = new RelationOps();
				relationOps[key] = ops;
			}
			return ops;
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		public static ParseObject Create(string className)
		{
			return className == ParseStore.UserClass ? new ParseUser() : new ParseObject(className);
		}

		public static ParseObject CreateWithoutData(string className, string objectId)
		{
			ParseObject obj = Create(className);
			obj.ObjectId = objectId;
			obj.IsDataAvailable = false;
			return obj;
		}

		public static T CreateWithoutData<T>(string objectId) where T : ParseObject
		{
			// Only ParseUser maps to a class name here, and any other T throws ArgumentException;
			// the Parse SDK reads the class name from the ParseClassName attribute of any
			// registered subclass.
			string name = typeof(T) == typeof(ParseUser) ? ParseStore.UserClass : null;
			if (name == null)
			{
				throw new ArgumentException("Only ParseUser has a class of its own; use CreateWithoutData(className, objectId).");
			}
			return (T)CreateWithoutData(name, objectId);
		}

		public Task SaveAsync()
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					SaveLocked(new HashSet<ParseObject>());
				}
			});
		}

		public static Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
		{
			var list = objects.ToList();
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					var saved = new HashSet<ParseObject>();
					foreach (T obj in list)
					{
						obj.SaveLocked(saved);
					}
				}
			});
		}

		/// <summary>Checks before a save (ParseUser: the user name stays unique).</summary>
		internal virtual void BeforeSaveLocked(JObject record)
		{
		}

		internal void SaveLocked(HashSet<ParseObject> saved)
		{
			if (!saved.Add(this))
			{
				return;
			}
			// Objects this one points to are saved first when new or changed, so that they have ids.
			foreach (string key in dirtyKeys)
			{
				// Only a ParseObject or ParseFile held directly in a field is saved first; one
				// nested in a list or dictionary is not, unlike the Parse SDK, which also saves
				// unsaved objects inside collections, so a new nested object is encoded with a
				// null objectId.
				object value = fields[key];
				if (value is ParseObject && ((ParseObject)value).IsDirty)
				{
					((ParseObject)value).SaveLocked(saved);
				}
				else if (value is ParseFile && !((ParseFile)value).IsSaved)
				{
					((ParseFile)value).SaveLocked();
				}
			}
			foreach (RelationOps ops in relationOps.Values)
			{
				foreach (ParseObject obj in ops.Adds.Concat(ops.Removes))
				{
					if (obj.ObjectId == null)
					{
						obj.SaveLocked(saved);
					}
				}
			}

			JObject records = ParseStore.Class(className);
			JObject record;
			DateTime now = DateTime.UtcNow;
			bool isNew = ObjectId == null;
			if (isNew)
			{
				record = new JObject();
				record["createdAt"] = ParseStore.FormatDate(now);
			}
			else
			{
				record = records[ObjectId] as JObject;
				if (record == null)
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found for update.");
				}
				record = (JObject)record.DeepClone();
			}

			foreach (string key in dirtyKeys)
			{
				if (!(fields[key] is ParseRelationBase))
				{
					record[key] = ParseStore.Encode(fields[key]);
				}
			}
			foreach (string key in removedKeys)
			{
				record.Remove(key);
			}
			foreach (var pair in relationOps)
			{
				string target;
				List<string> ids = ParseStore.RelationIds(record, pair.Key, out target);
				target = target ?? pair.Value.TargetClassName;
				foreach (ParseObject obj in pair.Value.Adds)
				{
					if (!ids.Contains(obj.ObjectId))
					{
						ids.Add(obj.ObjectId);
					}
				}
				foreach (ParseObject obj in pair.Value.Removes)
				{
					ids.Remove(obj.ObjectId);
				}
				record[pair.Key] = new JObject { ["__type"] = "Relation", ["className"] = target, ["objectIds"] = new JArray(ids) };
			}
			BeforeSaveLocked(record);
			record["updatedAt"] = ParseStore.FormatDate(now);

			if (isNew)
			{
				ObjectId = ParseStore.NewId(className);
				record["objectId"] = ObjectId;
			}
			records[ObjectId] = record;
			ParseStore.WriteClass(className);

			dirtyKeys.Clear();
			removedKeys.Clear();
			relationOps.Clear();
			MergeLocked(record, false);
		}

		/// <summary>Takes the record's values: all of them, or (keepLocal) those not set locally.</summary>
		internal void MergeLocked(JObject record, bool overwrite)
		{
			CreatedAt = ParseStore.RecordDate(record, "createdAt");
			UpdatedAt = ParseStore.RecordDate(record, "updatedAt");
			foreach (var property in record.Properties())
			{
				string key = property.Name;
				if (ParseStore.HiddenKeys.Contains(key) || dirtyKeys.Contains(key) || removedKeys.Contains(key))
				{
					continue;
				}
				if (!overwrite && fields.ContainsKey(key) && !(fields[key] is ParseRelationBase))
				{
					continue;
				}
				var token = property.Value as JObject;
				if (token != null && (string)token["__type"] == "Relation")
				{
					fields[key] = new ParseRelation<ParseObject>(this, key, (string)token["className"]);
				}
				else
				{
					fields[key] = ParseStore.Decode(property.Value);
				}
			}
			if (overwrite)
			{
				foreach (string key in fields.Keys.ToList())
				{
					if (record[key] == null && !dirtyKeys.Contains(key) && !(fields[key] is ParseRelationBase))
					{
						fields.Remove(key);
					}
				}
			}
			IsDataAvailable = true;
		}

		/// <summary>A fresh object holding a stored record.</summary>
		internal static ParseObject FromRecordLocked(string className, string objectId, JObject record)
		{
			ParseObject obj = Create(className);
			obj.ObjectId = objectId;
			obj.MergeLocked(record, true);
			obj.AfterLoadLocked(record);
			return obj;
		}

		internal virtual void AfterLoadLocked(JObject record)
		{
		}

		internal void FetchLocked()
		{
			JObject record = ParseStore.Get(className, ObjectId);
			if (record == null)
			{
				throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
			}
			MergeLocked(record, true);
			AfterLoadLocked(record);
		}

		public override string ToString()
		{
			return className + ":" + ObjectId;
		}
	}

	/// <summary>Fetch calls, as the SDK's extension methods.</summary>
	public static class ParseExtensions
	{
		public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					obj.FetchLocked();
				}
				return obj;
			});
		}
	}
}
