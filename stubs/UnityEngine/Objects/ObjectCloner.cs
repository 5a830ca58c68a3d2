// Stand-in for the Unity engine: Instantiate, copying an object tree and its components' fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
			if (srcGo == null)
				return CloneAsset(original);

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			Engine.BeginDefer();
			try
			{
				clone = CloneTree(srcGo, map);
				clone.name = srcGo.name + "(Clone)";
				foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
				{
					if (pair.Key is Component && !(pair.Key is Transform))
						CopyFields(pair.Key, pair.Value, map);
				}
				Transform ct = clone.transform;
				Transform st = srcGo.transform;
				if (position.HasValue)
				{
					if (parent != null) ct.SetParent(parent, false);
					ct.position = position.Value;
					ct.rotation = rotation.Value;
				}
				else if (parent != null)
				{
					if (worldPositionStays)
					{
						ct.localPosition = st.position;
						ct.localRotation = st.rotation;
						ct.localScale = st.lossyScale;
						ct.SetParent(parent, true);
					}
					else
						ct.SetParent(parent, false);
				}
				else if (st.parent != null)
				{
					ct.localPosition = st.position;
					ct.localRotation = st.rotation;
					ct.localScale = st.lossyScale;
				}
				Engine.DeferActivation(clone);
			}
			finally
			{
				Engine.EndDefer();
			}
			Object result;
			map.TryGetValue(original, out result);
			return result ?? clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.isStatic = src.isStatic;
			map[src] = dst;
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed || c is Transform) continue;
				Component n = dst.AddComponentSilently(c.GetType());
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				map[c] = n;
			}
			foreach (Transform child in st.m_Children)
			{
				if (child.m_Destroyed) continue;
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(dt, false);
			}
			return dst;
		}

		/// <summary>True for the engine's own base classes, whose state is not copied field by field.</summary>
		static bool IsCoreBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		/// <summary>Copies fields: the scripts' serialized ones (public or [SerializeField]), all of a stand-in's own.</summary>
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && !IsCoreBase(t); t = t.BaseType)
			{
				bool standIn = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (!standIn)
					{
						if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
						if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
						if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					}
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o)
			{
				Object mapped;
				return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate || v is Type) return v;
			if (depth > 8) return v;
			if (v is Array arr)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
			{
				Type def = t.GetGenericTypeDefinition();
				if (def == typeof(List<>))
				{
					IList copy = (IList)Activator.CreateInstance(t);
					foreach (object e in (IList)v) copy.Add(CopyValue(e, map, depth + 1));
					return copy;
				}
				// Dictionary fields get a copy of the source's entries. Unity does not serialize
				// dictionaries, so its clone keeps only what the field initializer sets.
				if (def == typeof(Dictionary<,>))
				{
					IDictionary copy = (IDictionary)Activator.CreateInstance(t);
					foreach (DictionaryEntry e in (IDictionary)v) copy[e.Key] = CopyValue(e.Value, map, depth + 1);
					return copy;
				}
			}
			if ((t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System"))
				return v;
			if (t.GetCustomAttribute<SerializableAttribute>(false) != null && !t.IsGenericType)
			{
				object copy = RuntimeHelpers.GetUninitializedObject(t);
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(Flags))
						if (!f.IsLiteral && !f.IsStatic)
							f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			// Instances of other classes end up shared by reference between the original and the
			// clone. Unity does not serialize such types and leaves the clone's field at its
			// initial value.
			return v;
		}

		/// <summary>A copy of an object that is not a GameObject (material, mesh, scriptable object...).</summary>
		static Object CloneAsset(Object original)
		{
			Type t = original.GetType();
			Object copy = (Object)RuntimeHelpers.GetUninitializedObject(t);
			copy.InitAsNew();
			// Every instance field of the asset is copied, private and non-serialized ones
			// included. Unity's Instantiate copies only serialized data.
			for (Type b = t; b != null && b != typeof(Object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(Flags))
					if (!f.IsLiteral && !f.IsStatic)
						f.SetValue(copy, CopyValue(f.GetValue(original), null, 0));
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
