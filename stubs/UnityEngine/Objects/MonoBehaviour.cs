// Stand-in for the Unity engine: MonoBehaviour (script components: coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_EnableCalled;
		internal bool m_Started;

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
			IEnumerator e = r as IEnumerator;
			if (e == null) return null;
			// An inactive object gives null here without the error that the IEnumerator overload
			// logs. Unity logs that error for both overloads.
			if (m_GameObject == null || !m_GameObject.activeInHierarchy) return null;
			return Engine.StartCoroutine(this, e, methodName);
		}

		/// <summary>
		/// Stopping is offered only by method name or for all coroutines. Unity can also stop a
		/// coroutine by its IEnumerator or its Coroutine.
		/// </summary>
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.m_MethodName == methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

		// ---- Invoke ----

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvokes(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>A data object that lives outside any GameObject.</summary>
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages.Call(o, "Awake");
			Messages.Call(o, "OnEnable");
			return o;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
