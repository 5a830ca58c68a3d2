// Stand-in for the mixpanel Unity SDK: Mixpanel and Value; calls are taken and nothing is sent.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mixpanel
{
	/// <summary>
	/// A JSON value: a string, number or boolean, or an object whose members are set with the string
	/// indexer (values convert from string, bool, int, long, float and double).
	/// </summary>
	public class Value
	{
		object scalar;
		Dictionary<string, Value> members;
		List<Value> items;

		public Value()
		{
		}

		public Value(string value) { scalar = value; }
		public Value(bool value) { scalar = value; }
		public Value(int value) { scalar = value; }
		public Value(long value) { scalar = value; }
		public Value(float value) { scalar = value; }
		public Value(double value) { scalar = value; }

		public static implicit operator Value(string value) { return new Value(value); }
		public static implicit operator Value(bool value) { return new Value(value); }
		public static implicit operator Value(int value) { return new Value(value); }
		public static implicit operator Value(long value) { return new Value(value); }
		public static implicit operator Value(float value) { return new Value(value); }
		public static implicit operator Value(double value) { return new Value(value); }

		public Value this[string key]
		{
			get
			{
				if (members == null)
				{
					members = new Dictionary<string, Value>();
				}
				Value value;
				if (!members.TryGetValue(key, out value))
				{
					value = new Value();
					members[key] = value;
				}
				return value;
			}
			set
			{
				if (members == null)
				{
					members = new Dictionary<string, Value>();
				}
				members[key] = value ?? new Value();
			}
		}

		public void append(Value value)
		{
			if (items == null)
			{
				items = new List<Value>();
			}
			items.Add(value);
		}

		public int size()
		{
			return members != null ? members.Count : (items != null ? items.Count : 0);
		}

		public bool isMember(string key)
		{
			return members != null && members.ContainsKey(key);
		}

		JToken ToToken()
		{
			if (members != null)
			{
				var obj = new JObject();
				foreach (var member in members)
				{
					obj[member.Key] = member.Value.ToToken();
				}
				return obj;
			}
			if (items != null)
			{
				return new JArray(items.Select(i => i.ToToken()));
			}
			return scalar == null ? JValue.CreateNull() : new JValue(scalar);
		}

		/// <summary>The value as indented JSON text.</summary>
		public string toStyledString()
		{
			return ToToken().ToString(Formatting.Indented) + "\n";
		}

		public override string ToString()
		{
			return ToToken().ToString(Formatting.None);
		}
	}

	/// <summary>The tracker. Every call is taken; nothing leaves the device.</summary>
	public static class Mixpanel
	{
		/// <summary>People (profile) calls.</summary>
		public static class people
		{
			public static void Set(string property, Value value) { }
			public static void Set(Value properties) { }
			public static void SetOnce(string property, Value value) { }
			public static void SetOnce(Value properties) { }
			public static void Increment(string property, double amount) { }
			public static void Append(string property, Value value) { }
			public static void Union(string property, Value values) { }
			public static void TrackCharge(double amount) { }
		}

		public static string DistinctId { get; private set; }

		public static void Init(string token) { }

		public static void Identify(string uniqueId)
		{
			DistinctId = uniqueId;
		}

		public static void Alias(string alias) { }

		public static void Register(string key, Value value) { }

		public static void Track(string eventName) { }

		public static void Track(string eventName, Value properties) { }

		public static void StartTimedEvent(string eventName) { }

		public static void FlushQueue() { }

		public static void Reset()
		{
			DistinctId = null;
		}
	}
}
