// Stand-in for NGUI: EventDelegate, one entry of a widget's event list (a callback or a target and method name).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCachedCallback;

	/// <summary>Removed from its list after it has run once.</summary>
	public bool oneShot = false;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; }
	}

	public bool isValid
	{
		get { return mCachedCallback != null || ((object)mTarget != null && mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
	}

	/// <summary>False while the target behaviour is disabled.</summary>
	public bool isEnabled
	{
		get
		{
			if (mCachedCallback != null && mCachedCallback.Target is MonoBehaviour mb) return mb != null && mb.enabled;
			return mTarget == null || mTarget.enabled;
		}
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCachedCallback = null;
	}

	public void Set(Callback call)
	{
		Clear();
		if (call == null) return;
		mCachedCallback = call;
		mTarget = call.Target as MonoBehaviour;
		mMethodName = call.Method.Name;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	/// <summary>Calls the callback, or the named method of the target found by reflection.</summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			if (mTarget is MonoBehaviour && mTarget == null) return false;
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo method = FindMethod(mTarget.GetType(), mMethodName);
		if (method == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		// Each parameter gets its declared default value, or else the zero value or null for its
		// type. NGUI's EventDelegate instead passes the parameter values stored on the delegate.
		ParameterInfo[] ps = method.GetParameters();
		object[] args = null;
		if (ps.Length > 0)
		{
			args = new object[ps.Length];
			for (int i = 0; i < ps.Length; ++i)
				args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
		}
		method.Invoke(mTarget, args);
		return true;
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = type; t != null; t = t.BaseType)
		{
			MethodInfo best = null;
			foreach (MethodInfo m in t.GetMethods(flags))
			{
				if (m.Name != name) continue;
				if (m.GetParameters().Length == 0) return m;
				if (best == null) best = m;
			}
			if (best != null) return best;
		}
		return null;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback cb) return mCachedCallback != null ? mCachedCallback == cb : (cb.Target as MonoBehaviour == mTarget && cb.Method.Name == mMethodName);
		if (obj is EventDelegate del)
		{
			if (ReferenceEquals(del, this)) return true;
			if (mCachedCallback != null && del.mCachedCallback != null) return mCachedCallback == del.mCachedCallback;
			return mTarget == del.mTarget && string.Equals(mMethodName, del.mMethodName);
		}
		return false;
	}

	/// <summary>
	/// NGUI's EventDelegate returns the same fixed hash for every instance. This stub hashes the
	/// method name, so equal entries still share a hash.
	/// </summary>
	public override int GetHashCode()
	{
		return mMethodName != null ? mMethodName.GetHashCode() : 0;
	}

	public override string ToString()
	{
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		return mMethodName ?? "[delegate]";
	}

	/// <summary>Runs every valid entry of the list; one-shot entries are removed.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null)
			{
				++i;
				continue;
			}
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot)
			{
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list)
			if (del != null && del.isValid) return true;
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(ev)) return;
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
