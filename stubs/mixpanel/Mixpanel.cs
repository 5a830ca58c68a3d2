// Stand-in for the mixpanel Unity SDK: Value, the events' properties (AnalyticsController logs them; nothing is sent).
using System.Collections.Generic;
using System.Globalization;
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
}
