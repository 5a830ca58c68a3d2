// Stand-in for SimpleJSON: JSON.Parse and the node classes (parsing handed to Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	/// <summary>Parses JSON text into nodes.</summary>
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			return JSONNode.From(JToken.Parse(text));
		}
	}

	/// <summary>
	/// A node of parsed JSON. Reading a missing key or index gives a node that compares equal to
	/// null and reads as an empty value, so chains of lookups don't throw.
	/// </summary>
	public class JSONNode
	{
		public virtual JSONNode this[int index]
		{
			get { return new JSONLazyCreator(); }
			set { }
		}

		public virtual JSONNode this[string key]
		{
			get { return new JSONLazyCreator(); }
			set { }
		}

		public virtual string Value
		{
			get { return ""; }
			set { }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public virtual IEnumerable<JSONNode> Childs
		{
			get { yield break; }
		}

		public virtual void Add(string key, JSONNode item)
		{
		}

		public void Add(JSONNode item)
		{
			Add("", item);
		}

		public virtual int AsInt
		{
			// Unlike SimpleJSON, which gives 0 whenever the text is not an integer, this falls
			// back to AsDouble and truncates, so "2.7" reads as 2 and "1e3" as 1000.
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (int)AsDouble; }
		}

		public virtual float AsFloat
		{
			get { return (float)AsDouble; }
		}

		public virtual double AsDouble
		{
			get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; }
		}

		public virtual bool AsBool
		{
			get
			{
				bool v;
				if (bool.TryParse(Value, out v))
				{
					return v;
				}
				// Unlike SimpleJSON, where any non-empty text that is not a boolean reads as true,
				// the text "0" reads as false here.
				return !string.IsNullOrEmpty(Value) && Value != "0";
			}
		}

		public JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		internal virtual JToken ToToken()
		{
			return JValue.CreateNull();
		}

		public override string ToString()
		{
			return ToToken().ToString(Formatting.None);
		}

		public virtual string ToString(string prefix)
		{
			return ToToken().ToString(Formatting.Indented);
		}

		internal static JSONNode From(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Array:
					var array = new JSONArray();
					foreach (JToken item in token)
					{
						array.Add(From(item));
					}
					return array;
				case JTokenType.Object:
					var obj = new JSONClass();
					foreach (var property in ((JObject)token).Properties())
					{
						obj.Add(property.Name, From(property.Value));
					}
					return obj;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return new JSONNull();
				case JTokenType.String:
					return new JSONData((string)token);
				case JTokenType.Boolean:
					return new JSONData((bool)token);
				case JTokenType.Date:
					// Newtonsoft's parser turns strings that look like dates into dates, so such a
					// value is rewritten in round-trip form and its text can differ from the
					// input, whereas SimpleJSON keeps the string as written.
					return new JSONData(((DateTime)token).ToString("o", CultureInfo.InvariantCulture));
				default:
					return new JSONData(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture), token.Type);
			}
		}

		public static implicit operator JSONNode(string value)
		{
			return new JSONData(value);
		}

		public static implicit operator string(JSONNode node)
		{
			return node == null ? null : node.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && (a is JSONLazyCreator || a is JSONNull))
			{
				return true;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	/// <summary>A JSON array.</summary>
	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < items.Count ? items[index] : new JSONLazyCreator(); }
			set
			{
				if (index >= 0 && index < items.Count)
				{
					items[index] = value;
				}
				else
				{
					items.Add(value);
				}
			}
		}

		public override JSONNode this[string key]
		{
			get { return new JSONLazyCreator(); }
			set { items.Add(value); }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override IEnumerable<JSONNode> Childs
		{
			get { return items.ToList(); }
		}

		public override void Add(string key, JSONNode item)
		{
			items.Add(item);
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal override JToken ToToken()
		{
			return new JArray(items.Select(i => i == null ? JValue.CreateNull() : i.ToToken()));
		}
	}

	/// <summary>A JSON object.</summary>
	public class JSONClass : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> members = new List<KeyValuePair<string, JSONNode>>();

		int IndexOf(string key)
		{
			return members.FindIndex(m => m.Key == key);
		}

		public override JSONNode this[string key]
		{
			get
			{
				int i = IndexOf(key);
				return i >= 0 ? members[i].Value : new JSONLazyCreator();
			}
			set
			{
				int i = IndexOf(key);
				if (i >= 0)
				{
					members[i] = new KeyValuePair<string, JSONNode>(key, value);
				}
				else
				{
					members.Add(new KeyValuePair<string, JSONNode>(key, value));
				}
			}
		}

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < members.Count ? members[index].Value : new JSONLazyCreator(); }
			set
			{
				if (index >= 0 && index < members.Count)
				{
					members[index] = new KeyValuePair<string, JSONNode>(members[index].Key, value);
				}
			}
		}

		public override int Count
		{
			get { return members.Count; }
		}

		public override IEnumerable<JSONNode> Childs
		{
			get { return members.Select(m => m.Value).ToList(); }
		}

		public IEnumerable<string> Keys
		{
			get { return members.Select(m => m.Key).ToList(); }
		}

		public override void Add(string key, JSONNode item)
		{
			if (string.IsNullOrEmpty(key))
			{
				key = Guid.NewGuid().ToString();
			}
			this[key] = item;
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			return members.ToList().GetEnumerator();
		}

		internal override JToken ToToken()
		{
			var obj = new JObject();
			foreach (var member in members)
			{
				obj[member.Key] = member.Value == null ? JValue.CreateNull() : member.Value.ToToken();
			}
			return obj;
		}
	}

	/// <summary>A string, number or boolean.</summary>
	public class JSONData : JSONNode
	{
		string data;
		readonly JTokenType type;

		public JSONData(string value)
		{
			data = value;
			type = JTokenType.String;
		}

		public JSONData(bool value)
		{
			data = value ? "true" : "false";
			type = JTokenType.Boolean;
		}

		public JSONData(int value)
		{
			data = value.ToString(CultureInfo.InvariantCulture);
			type = JTokenType.Integer;
		}

		public JSONData(double value)
		{
			data = value.ToString("R", CultureInfo.InvariantCulture);
			type = JTokenType.Float;
		}

		public JSONData(float value) : this((double)value)
		{
		}

		internal JSONData(string value, JTokenType type)
		{
			data = value;
			this.type = type;
		}

		public override string Value
		{
			get { return data; }
			set { data = value; }
		}

		internal override JToken ToToken()
		{
			switch (type)
			{
				case JTokenType.Boolean:
					return new JValue(AsBool);
				case JTokenType.Integer:
				case JTokenType.Float:
					return JToken.Parse(data);
				default:
					return new JValue(data);
			}
		}
	}

	/// <summary>The JSON null literal; compares equal to null.</summary>
	public class JSONNull : JSONNode
	{
		public override string Value
		{
			get { return "null"; }
			set { }
		}
	}

	/// <summary>What a missing key or index gives: compares equal to null, reads as "".</summary>
	internal class JSONLazyCreator : JSONNode
	{
		/// <summary>
		/// Unlike SimpleJSON, whose lazy creator inserts a new node into its parent once a child is
		/// set or added on it, this node keeps no parent and its inherited setters and Add do
		/// nothing, so a write such as node["a"]["b"] = "x" through a missing key is dropped.
		/// </summary>
		public override string Value
		{
			get { return ""; }
			set { }
		}
	}
}
