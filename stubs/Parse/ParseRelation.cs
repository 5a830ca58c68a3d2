// Stand-in for the Parse SDK: ParseRelation, a many-to-many field kept as a list of object ids.
using System;
using System.Collections.Generic;

namespace Parse
{
	/// <summary>What every relation knows: its parent, its key and the class it points to.</summary>
	public abstract class ParseRelationBase
	{
		internal readonly ParseObject parent;
		internal readonly string key;
		internal string TargetClassName;

		internal ParseRelationBase(ParseObject parent, string key, string targetClassName)
		{
			this.parent = parent;
			this.key = key;
			TargetClassName = targetClassName;
		}
	}

	/// <summary>
	/// A relation field. Add and Remove take effect when the parent is saved; Query finds the objects
	/// the stored relation holds.
	/// </summary>
	public class ParseRelation<T> : ParseRelationBase where T : ParseObject
	{
		internal ParseRelation(ParseObject parent, string key, string targetClassName) : base(parent, key, targetClassName)
		{
		}

		public void Add(T obj)
		{
			Check(obj);
			var ops = parent.OpsFor(key);
			ops.TargetClassName = TargetClassName;
			ops.Removes.RemoveAll(o => o == obj || (o.ObjectId != null && o.ObjectId == obj.ObjectId));
			ops.Adds.Add(obj);
		}

		public void Remove(T obj)
		{
			Check(obj);
			var ops = parent.OpsFor(key);
			ops.TargetClassName = TargetClassName;
			ops.Adds.RemoveAll(o => o == obj || (o.ObjectId != null && o.ObjectId == obj.ObjectId));
			ops.Removes.Add(obj);
		}

		void Check(T obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			if (TargetClassName == null)
			{
				TargetClassName = obj.ClassName;
			}
			else if (TargetClassName != obj.ClassName)
			{
				throw new ArgumentException("Related object must be a " + TargetClassName + ", not a " + obj.ClassName + ".");
			}
		}

		/// <summary>Objects the saved relation holds (an unknown target class finds nothing).</summary>
		public ParseQuery<T> Query
		{
			get
			{
				ParseObject owner = parent;
				string relationKey = key;
				string target = TargetClassName ?? (typeof(T) == typeof(ParseUser) ? ParseStore.UserClass : "_Unknown");
				return new ParseQuery<T>(target).WhereIdIn(() =>
				{
					string storedClass;
					List<string> ids = ParseStore.RelationIds(ParseStore.Get(owner.ClassName, owner.ObjectId), relationKey, out storedClass);
					return storedClass == null || storedClass == target ? ids : new List<string>();
				});
			}
		}
	}
}
