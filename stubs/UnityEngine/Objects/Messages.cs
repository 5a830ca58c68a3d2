// Stand-in for the Unity engine: calling script methods by name (messages and lifecycle callbacks).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The method of that name (private ones of base classes too) taking argCount parameters (-1: any of 0 or 1).</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			MethodInfo found;
			if (s_Cache.TryGetValue(key, out found)) return found;
			found = null;
			for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (argCount < 0 ? n <= 1 : n == argCount)
					{
						found = m;
						break;
					}
				}
			}
			s_Cache[key] = found;
			return found;
		}

		/// <summary>Calls a parameterless method if the object has one; exceptions are logged, as the engine does.</summary>
		internal static object Call(object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			if (m == null) return null;
			return Invoke(m, target, null);
		}

		/// <summary>Calls the method with the argument, or without it if the script's method takes none (as Unity allows).</summary>
		internal static object Call(object target, string name, object arg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 1);
			if (m != null) return Invoke(m, target, new object[] { arg });
			m = FindMethod(target.GetType(), name, 0);
			return m == null ? null : Invoke(m, target, null);
		}

		internal static object Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls the method on every script of the object; true if one had it.</summary>
		internal static bool Send(GameObject go, string name, object value)
		{
			bool any = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				MethodInfo m = null;
				if (value != null) m = FindMethod(c.GetType(), name, 1);
				if (m == null) m = FindMethod(c.GetType(), name, 0);
				if (m == null && value == null) m = FindMethod(c.GetType(), name, 1);
				if (m == null) continue;
				any = true;
				object[] args = null;
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1)
				{
					object v = value;
					if (v == null && ps[0].ParameterType.IsValueType) v = Activator.CreateInstance(ps[0].ParameterType);
					args = new object[] { v };
				}
				Invoke(m, c, args);
			}
			return any;
		}
	}
}
