using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// XML (de)serialization of content and settings. A class's subclasses from its own assembly are
/// known to its serializer, so a HikeRoute saved as RouteContent reads back as a HikeRoute.
/// </summary>
public static class XmlSerialization
{
	private static readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

	/// <summary>
	/// Writes the item to the path (folders are made as needed), UTF-8 and indented.
	/// </summary>
	public static void SerializeToFile<T>(T item, string path)
	{
		string directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory))
		{
			Directory.CreateDirectory(directory);
		}
		var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
		using (var writer = XmlWriter.Create(path, settings))
		{
			GetSerializer(RootType(item), null, null).Serialize(writer, item);
		}
	}

	/// <summary>
	/// The object the XML text holds, or null (logged) when it is not a T.
	/// </summary>
	public static T Deserialize<T>(string xml)
	{
		return Deserialize<T>(xml, null, null);
	}

	/// <summary>
	/// As Deserialize(xml), with more types the XML may hold and the default namespace of
	/// elements; either may be null.
	/// </summary>
	public static T Deserialize<T>(string xml, Type[] extraTypes, string defaultNamespace)
	{
		if (string.IsNullOrEmpty(xml))
		{
			return default(T);
		}
		try
		{
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (var reader = XmlReader.Create(new StringReader(xml), settings))
			{
				return (T)GetSerializer(typeof(T), extraTypes, defaultNamespace).Deserialize(reader);
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("XmlSerialization.Deserialize<" + typeof(T).Name + "> failed: " + e.Message + (e.InnerException != null ? " (" + e.InnerException.Message + ")" : string.Empty));
			return default(T);
		}
	}

	private static Type RootType<T>(T item)
	{
		// A value passed as object is written as what it is.
		return typeof(T) == typeof(object) && item != null ? item.GetType() : typeof(T);
	}

	private static XmlSerializer GetSerializer(Type type, Type[] extraTypes, string defaultNamespace)
	{
		var key = new StringBuilder(type.AssemblyQualifiedName).Append('|').Append(defaultNamespace);
		if (extraTypes != null)
		{
			foreach (Type extra in extraTypes)
			{
				key.Append('|').Append(extra.AssemblyQualifiedName);
			}
		}
		lock (serializers)
		{
			XmlSerializer serializer;
			if (!serializers.TryGetValue(key.ToString(), out serializer))
			{
				var types = new List<Type>();
				if (extraTypes != null)
				{
					types.AddRange(extraTypes);
				}
				Type[] withSubclasses = types.Concat(Subclasses(type)).ToArray();
				try
				{
					serializer = new XmlSerializer(type, ObsoleteErrorMembers(withSubclasses.Concat(new[] { type })), withSubclasses, null, defaultNamespace);
				}
				catch (InvalidOperationException)
				{
					// A subclass XmlSerializer can't handle: the type is read without its subclasses.
					serializer = new XmlSerializer(type, ObsoleteErrorMembers(types.Concat(new[] { type })), types.ToArray(), null, defaultNamespace);
				}
				serializers.Add(key.ToString(), serializer);
			}
			return serializer;
		}
	}

	/// <summary>
	/// Leaves out the members marked [Obsolete(..., true)] of the types and of the types they hold: .NET's
	/// XmlSerializer refuses them (e.g. BigMapSettings.useProceduralTextures), where the files were written without
	/// them.
	/// </summary>
	private static XmlAttributeOverrides ObsoleteErrorMembers(IEnumerable<Type> roots)
	{
		var overrides = new XmlAttributeOverrides();
		var seen = new HashSet<Type>();
		var queue = new Queue<Type>(roots);
		while (queue.Count > 0)
		{
			Type t = queue.Dequeue();
			if (t == null || !seen.Add(t) || t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(object))
			{
				continue;
			}
			if (t.IsArray)
			{
				queue.Enqueue(t.GetElementType());
				continue;
			}
			if (t.IsGenericType)
			{
				foreach (Type argument in t.GetGenericArguments())
				{
					queue.Enqueue(argument);
				}
			}
			if (t.Assembly == typeof(object).Assembly)
			{
				continue;
			}
			foreach (MemberInfo member in t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				var obsolete = member.GetCustomAttribute<ObsoleteAttribute>();
				if (obsolete != null && obsolete.IsError)
				{
					overrides.Add(t, member.Name, new XmlAttributes { XmlIgnore = true });
				}
				else if (member is FieldInfo)
				{
					queue.Enqueue(((FieldInfo)member).FieldType);
				}
				else if (member is PropertyInfo)
				{
					queue.Enqueue(((PropertyInfo)member).PropertyType);
				}
			}
			queue.Enqueue(t.BaseType);
		}
		return overrides;
	}

	private static IEnumerable<Type> Subclasses(Type type)
	{
		if (!type.IsClass || type.IsSealed || type == typeof(object) || type == typeof(string))
		{
			yield break;
		}
		Type[] candidates;
		try
		{
			candidates = type.Assembly.GetTypes();
		}
		catch (System.Reflection.ReflectionTypeLoadException e)
		{
			candidates = Array.FindAll(e.Types, t => t != null);
		}
		foreach (Type candidate in candidates)
		{
			if (candidate != type && type.IsAssignableFrom(candidate) && !candidate.IsAbstract && !candidate.IsGenericTypeDefinition
				&& candidate.IsVisible && candidate.GetConstructor(Type.EmptyTypes) != null)
			{
				yield return candidate;
			}
		}
	}
}
