// Stand-in for the Unity engine: Object, the base of everything the engine owns (null when destroyed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID = 1;

		internal int m_InstanceID;
		internal string m_Name;
		internal bool m_Destroyed;

		public Object()
		{
			m_InstanceID = s_NextInstanceID++;
			m_Name = "";
		}

		/// <summary>Gives an object made without its constructor (a clone) its own id.</summary>
		internal void InitAsNew()
		{
			m_InstanceID = s_NextInstanceID++;
			m_Name = "";
			m_Destroyed = false;
		}

		public string name
		{
			get { return GetNameInternal(); }
			set { SetNameInternal(value); }
		}

		internal virtual string GetNameInternal() { return m_Name; }
		internal virtual void SetNameInternal(string value) { m_Name = value; }

		/// <summary>True for a null reference or an object that was destroyed.</summary>
		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (other as Object);
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return ObjectCloner.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		// ---- Destroy ----

		/// <summary>Destroys the object at the end of the frame (or after t seconds).</summary>
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// This stub ignores allowDestroyingAssets and destroys any object; Unity refuses to
			// destroy an asset unless that argument is true.
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		/// <summary>Called when the object is destroyed; subclasses free what they own.</summary>
		internal virtual void OnDestroyInternal() { m_Destroyed = true; }

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.LiveObjectsOfType(type, false))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.LiveObjectsOfType(typeof(T), false))
				list.Add((T)o);
			return list.ToArray();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}
	}
}
