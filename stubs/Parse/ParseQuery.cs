// Stand-in for the Parse SDK: ParseQuery, queries filtered for real over the local store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
	/// <summary>
	/// A query over one class. Each Where/Include/Limit call gives a new query; the store is read when
	/// the query runs.
	/// </summary>
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		/// <summary>Each entry makes the test for one run (a subquery is run once per run).</summary>
		readonly List<Func<Func<ParseObject, bool>>> constraints = new List<Func<Func<ParseObject, bool>>>();
		readonly List<KeyValuePair<string, bool>> orderings = new List<KeyValuePair<string, bool>>();
		readonly List<string> includes = new List<string>();
		int skip;
		int limit = -1;

		/// <summary>
		/// Only ParseUser gets a class name here; for any other T the null name reaches the check
		/// in the string constructor, which throws ArgumentException, whereas the SDK takes the
		/// class name that T is registered under.
		/// </summary>
		public ParseQuery() : this(typeof(T) == typeof(ParseUser) ? ParseStore.UserClass : null)
		{
		}

		public ParseQuery(string className)
		{
			if (string.IsNullOrEmpty(className))
			{
				throw new ArgumentException("A query needs a class name.");
			}
			this.className = className;
		}

		ParseQuery(ParseQuery<T> source)
		{
			className = source.className;
			constraints.AddRange(source.constraints);
			orderings.AddRange(source.orderings);
			includes.AddRange(source.includes);
			skip = source.skip;
			limit = source.limit;
		}

		public string ClassName
		{
			get { return className; }
		}

		ParseQuery<T> With(Func<Func<ParseObject, bool>> constraint)
		{
			var query = new ParseQuery<T>(this);
			query.constraints.Add(constraint);
			return query;
		}

		ParseQuery<T> Where(Func<ParseObject, bool> test)
		{
			return With(() => test);
		}

		internal ParseQuery<T> WhereIdIn(Func<ICollection<string>> ids)
		{
			return With(() =>
			{
				var set = new HashSet<string>(ids());
				return obj => set.Contains(obj.ObjectId);
			});
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return Where(obj => Matches(obj, key, v => ValuesEqual(v, value)));
		}

		/// <summary>A regular expression on a string field (on a pointer, its object id).</summary>
		public ParseQuery<T> WhereMatches(string key, string regex)
		{
			return WhereMatches(key, regex, null);
		}

		public ParseQuery<T> WhereMatches(string key, string regex, string modifiers)
		{
			var options = RegexOptions.None;
			if (modifiers != null && modifiers.Contains("i"))
			{
				options |= RegexOptions.IgnoreCase;
			}
			if (modifiers != null && modifiers.Contains("m"))
			{
				options |= RegexOptions.Multiline;
			}
			var pattern = new Regex(regex, options);
			return Where(obj => Matches(obj, key, v => TextOf(v) != null && pattern.IsMatch(TextOf(v))));
		}

		/// <summary>The pointer in key points to an object the other query finds.</summary>
		public ParseQuery<T> WhereMatchesQuery<TOther>(string key, ParseQuery<TOther> query) where TOther : ParseObject
		{
			return With(() =>
			{
				var ids = new HashSet<string>(query.RunLocked(false, false).Select(o => o.ObjectId));
				return obj => Matches(obj, key, v => v is ParseObject && ids.Contains(((ParseObject)v).ObjectId));
			});
		}

		public ParseQuery<T> Include(string path)
		{
			var query = new ParseQuery<T>(this);
			query.includes.Add(path);
			return query;
		}

		public ParseQuery<T> OrderBy(string key)
		{
			var query = new ParseQuery<T>(this);
			query.orderings.Clear();
			query.orderings.Add(new KeyValuePair<string, bool>(key, false));
			return query;
		}

		public ParseQuery<T> ThenBy(string key)
		{
			var query = new ParseQuery<T>(this);
			query.orderings.Add(new KeyValuePair<string, bool>(key, false));
			return query;
		}

		public ParseQuery<T> Limit(int count)
		{
			var query = new ParseQuery<T>(this);
			query.limit = count;
			return query;
		}

		public ParseQuery<T> Skip(int count)
		{
			var query = new ParseQuery<T>(this);
			query.skip = count;
			return query;
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					return (IEnumerable<T>)RunLocked(true);
				}
			});
		}

		public Task<T> FirstAsync()
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					T first = Limit(1).RunLocked(true).FirstOrDefault();
					if (first == null)
					{
						throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query.");
					}
					return first;
				}
			});
		}

		public Task<int> CountAsync()
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					var query = new ParseQuery<T>(this);
					query.skip = 0;
					query.limit = -1;
					return query.RunLocked(false, false).Count;
				}
			});
		}

		public Task<T> GetAsync(string objectId)
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					T found = WhereEqualTo("objectId", objectId).Limit(1).RunLocked(true).FirstOrDefault();
					if (found == null)
					{
						throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
					}
					return found;
				}
			});
		}

		internal List<T> RunLocked(bool resolveIncludes, bool capped = true)
		{
			var tests = constraints.Select(c => c()).ToList();
			IEnumerable<T> found = ParseStore.Class(className).Properties()
				.Select(p => (T)ParseObject.FromRecordLocked(className, p.Name, (JObject)p.Value))
				.Where(obj => tests.All(test => test(obj)))
				.ToList();
			if (orderings.Count > 0)
			{
				var list = found.ToList();
				list.Sort((a, b) =>
				{
					foreach (var order in orderings)
					{
						object va, vb;
						TryField(a, order.Key, out va);
						TryField(b, order.Key, out vb);
						int c = Compare(va, vb);
						if (c != 0)
						{
							return order.Value ? -c : c;
						}
					}
					return 0;
				});
				found = list;
			}
			found = found.Skip(skip);
			// The server's own cap is 100 when no limit is given.
			found = found.Take(limit >= 0 ? limit : (capped ? 100 : int.MaxValue));
			var results = found.ToList();
			if (resolveIncludes)
			{
				foreach (T obj in results)
				{
					foreach (string path in includes)
					{
						IncludeLocked(obj, path.Split('.'), 0);
					}
				}
			}
			return results;
		}

		static void IncludeLocked(ParseObject obj, string[] path, int index)
		{
			object value;
			if (index >= path.Length || !obj.fields.TryGetValue(path[index], out value))
			{
				return;
			}
			var pointer = value as ParseObject;
			if (pointer == null)
			{
				return;
			}
			if (!pointer.IsDataAvailable)
			{
				JObject record = ParseStore.Get(pointer.ClassName, pointer.ObjectId);
				if (record == null)
				{
					return;
				}
				pointer.MergeLocked(record, true);
				pointer.AfterLoadLocked(record);
			}
			IncludeLocked(pointer, path, index + 1);
		}

		static bool TryField(ParseObject obj, string key, out object value)
		{
			switch (key)
			{
				case "objectId":
					value = obj.ObjectId;
					return true;
				case "createdAt":
					value = obj.CreatedAt;
					return obj.CreatedAt != null;
				case "updatedAt":
					value = obj.UpdatedAt;
					return obj.UpdatedAt != null;
			}
			if (obj.fields.TryGetValue(key, out value))
			{
				return true;
			}
			// Callers also write the id's key with a capital; a class without such a field means the id.
			if (key == "ObjectId")
			{
				value = obj.ObjectId;
				return true;
			}
			return false;
		}

		/// <summary>The test on the field's value, or on any item when the field is a list.</summary>
		static bool Matches(ParseObject obj, string key, Func<object, bool> test)
		{
			object value;
			if (!TryField(obj, key, out value))
			{
				return test(null);
			}
			if (value is IList && !(value is string))
			{
				return ((IList)value).Cast<object>().Any(test);
			}
			return test(value);
		}

		static string TextOf(object value)
		{
			if (value is ParseObject)
			{
				return ((ParseObject)value).ObjectId;
			}
			return value as string;
		}

		static object Normalise(object value)
		{
			if (value is ParseObject)
			{
				return ((ParseObject)value).ClassName + ":" + ((ParseObject)value).ObjectId;
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToUniversalTime().Ticks;
			}
			if (value is Enum)
			{
				return Convert.ToDouble(value);
			}
			if (value != null && value.GetType().IsPrimitive && !(value is bool) && !(value is char))
			{
				return Convert.ToDouble(value);
			}
			if (value is decimal)
			{
				return Convert.ToDouble(value);
			}
			return value;
		}

		static bool ValuesEqual(object a, object b)
		{
			return Equals(Normalise(a), Normalise(b));
		}

		static int Compare(object a, object b)
		{
			object na = Normalise(a), nb = Normalise(b);
			if (na == null || nb == null)
			{
				return na == null ? (nb == null ? 0 : -1) : 1;
			}
			if (na is long && nb is long)
			{
				return ((long)na).CompareTo((long)nb);
			}
			if (na is double && nb is double)
			{
				return ((double)na).CompareTo((double)nb);
			}
			if (na is string && nb is string)
			{
				return string.CompareOrdinal((string)na, (string)nb);
			}
			if (na is bool && nb is bool)
			{
				return ((bool)na).CompareTo((bool)nb);
			}
			return string.CompareOrdinal(na.ToString(), nb.ToString());
		}
	}
}
