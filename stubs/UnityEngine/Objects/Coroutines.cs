// Stand-in for the Unity engine: coroutines and the things a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>Something a coroutine waits on while keepWaiting is true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>An operation that finishes later (scene loads, unloads).</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		bool m_AllowSceneActivation = true;

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }

		public bool allowSceneActivation
		{
			get { return m_AllowSceneActivation; }
			set { m_AllowSceneActivation = value; }
		}

		public event Action<AsyncOperation> completed;

		internal void Finish()
		{
			m_Progress = 1f;
			m_IsDone = true;
			if (completed != null) completed(this);
		}
	}

	/// <summary>A running coroutine: a stack of enumerators and what the top one waits on.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		/// <summary>It ended with an exception: a coroutine waiting on it never goes on, as in the engine.</summary>
		internal bool m_Threw;
		// what the coroutine waits on
		int m_WaitFrame = -1;
		float m_WaitTime = float.NegativeInfinity;
		internal bool m_WaitEndOfFrame;
		object m_WaitObject;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (m_Done) return false;
			if (m_WaitEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (Time.frameCount <= m_WaitFrame) return false;
			if (Time.time < m_WaitTime) return false;
			if (m_WaitObject != null && KeepWaiting(m_WaitObject)) return false;
			return true;
		}

		/// <summary>True if it waits on another coroutine that has just finished.</summary>
		internal bool WaitsOnFinishedCoroutine { get { return !m_Done && m_WaitObject is Coroutine c && c.m_Done && !c.m_Threw; } }

		static bool KeepWaiting(object o)
		{
			if (o is Coroutine c) return !c.m_Done || c.m_Threw;
			if (o is AsyncOperation op) return !op.isDone;
			Type t = o.GetType();
			PropertyInfo p = t.GetProperty("keepWaiting", BindingFlags.Public | BindingFlags.Instance);
			if (p != null && p.PropertyType == typeof(bool)) return (bool)p.GetValue(o);
			p = t.GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
			if (p != null && p.PropertyType == typeof(bool)) return !(bool)p.GetValue(o);
			return false;
		}

		static bool IsAwaitable(object o)
		{
			if (o is Coroutine || o is AsyncOperation) return true;
			Type t = o.GetType();
			PropertyInfo p = t.GetProperty("keepWaiting", BindingFlags.Public | BindingFlags.Instance);
			if (p != null && p.PropertyType == typeof(bool)) return true;
			p = t.GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
			return p != null && p.PropertyType == typeof(bool);
		}

		/// <summary>Runs until the next yield that waits; marks the coroutine done at its end.</summary>
		internal void Step()
		{
			m_WaitFrame = -1;
			m_WaitTime = float.NegativeInfinity;
			m_WaitEndOfFrame = false;
			m_WaitObject = null;
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_Threw = true;
					m_Done = true;
					return;
				}
				if (m_Done) return;
				if (!moved)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) m_Done = true;
					continue;
				}
				object cur = top.Current;
				if (cur == null || cur is WaitForFixedUpdate)
				{
					m_WaitFrame = Time.frameCount;
					return;
				}
				if (cur is WaitForSeconds ws)
				{
					m_WaitFrame = Time.frameCount;
					m_WaitTime = Time.time + ws.m_Seconds;
					return;
				}
				if (cur is WaitForEndOfFrame)
				{
					m_WaitEndOfFrame = true;
					return;
				}
				if (cur is CustomYieldInstruction || (cur is IEnumerator && !IsAwaitable(cur)))
				{
					m_Stack.Push((IEnumerator)cur);
					continue;
				}
				if (IsAwaitable(cur))
				{
					if (!KeepWaiting(cur)) continue;
					m_WaitObject = cur;
					return;
				}
				// anything else waits one frame
				m_WaitFrame = Time.frameCount;
				return;
			}
		}
	}
}
