/*
 * Turns an object graph into bytes and back, for files written by SerializeToFile and read by
 * Deserialize. Write puts a header of magic and version bytes, then one GraphWriter walks the
 * graph and emits a tag byte per value. Types and reference objects get ids in order of first
 * appearance, and GraphReader rebuilds both lists in the same order, so the writer's and reader's
 * numbering must stay in step. TypeLayout decides, once per type, whether values go out as a
 * dictionary, list, collection or field by field. ResolveType maps stored type names back to
 * loaded types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Writes and reads object graphs in the app's binary format: every instance field of a class or
/// struct (public or not, from the whole class hierarchy) except [NonSerialized] ones, delegates
/// and engine objects; lists, dictionaries and sets by their items; shared and circular references
/// kept. Fields are matched by name on reading, so added or removed fields are tolerated. Objects
/// are made without running constructors, as .NET's old binary formatter did.
/// </summary>
public static class BinarySerialization
{
	/// <summary>
	/// The four ASCII bytes at the start of every file written here; Read also accepts
	/// NativeSerialization.kMagic, so files with either header go through the same reader.
	/// </summary>
	internal const string kMagic = "FMBS";

	/// <summary>
	/// Writes the item to the path, making its folder first when asked (the default).
	/// </summary>
	public static void SerializeToFile(object item, string path, bool createDirectory = true)
	{
		WriteFile(item, path, createDirectory, kMagic);
	}

	/// <summary>
	/// The object held in the bytes, or null (logged) when they hold no T.
	/// </summary>
	public static T Deserialize<T>(byte[] data)
	{
		// The owner string only prefixes the log messages.
		return Read<T>(data, "BinarySerialization");
	}

	internal static void WriteFile(object item, string path, bool createDirectory, string magic)
	{
		// A bare file name gives an empty directory, and then no folder is made.
		string directory = Path.GetDirectoryName(path);
		if (createDirectory && !string.IsNullOrEmpty(directory))
		{
			Directory.CreateDirectory(directory);
		}
		File.WriteAllBytes(path, Write(item, magic));
	}

	internal static byte[] Write(object item, string magic)
	{
		using (var stream = new MemoryStream())
		{
			// leaveOpen keeps the MemoryStream usable after the writer is disposed, so the
			// disposed writer's output is complete before ToArray.
			using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				writer.Write(Encoding.ASCII.GetBytes(magic));
				writer.Write(kFormatVersion);
				// A new GraphWriter per call, so object and type ids start from 0 in every file.
				new GraphWriter(writer).WriteValue(item);
			}
			return stream.ToArray();
		}
	}

	internal static T Read<T>(byte[] data, string owner)
	{
		// Five bytes is the header alone: four magic bytes and one version byte.
		if (data == null || data.Length < 5)
		{
			UnityEngine.Debug.LogError(owner + ".Deserialize<" + typeof(T).Name + ">: no data");
			return default(T);
		}
		try
		{
			using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
			{
				string magic = Encoding.ASCII.GetString(reader.ReadBytes(4));
				if (magic != kMagic && magic != NativeSerialization.kMagic)
				{
					throw new InvalidDataException("not a file of the app's binary format");
				}
				byte version = reader.ReadByte();
				// Versions up to kFormatVersion are read; only newer ones are refused.
				if (version > kFormatVersion)
				{
					throw new InvalidDataException("format version " + version + " is newer than " + kFormatVersion);
				}
				object value = new GraphReader(reader).ReadValue();
				// Null passes for any T. Another type throws here, and like every other failure it
				// is caught below, logged and turned into default(T).
				if (value == null || value is T)
				{
					return (T)value;
				}
				throw new InvalidCastException("holds a " + value.GetType().FullName);
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError(owner + ".Deserialize<" + typeof(T).Name + "> failed: " + e.Message);
			return default(T);
		}
	}

	private const byte kFormatVersion = 1;

	/// <summary>
	/// Tags are stored as their byte values in the order listed, so moving or inserting one changes
	/// the meaning of existing files.
	/// </summary>
	private enum Tag : byte
	{
		Null, Bool, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal, Char, String,
		DateTime, TimeSpan, Guid, Enum, TypeValue, Reference, Array, PrimitiveArray, List, Dictionary, Collection, Object, Struct,
	}

	/// <summary>
	/// How a type is written, and the fields of the object-like ones.
	/// </summary>
	private sealed class TypeLayout
	{
		public Type Type;
		public Tag Kind;
		public FieldInfo[] Fields;
		public string[] FieldNames;
		public MethodInfo AddMethod;

		/// <summary>
		/// Layouts are computed once per type and shared by writers and readers; the lock covers
		/// calls from several threads.
		/// </summary>
		private static readonly Dictionary<Type, TypeLayout> cache = new Dictionary<Type, TypeLayout>();

		public static TypeLayout Get(Type type)
		{
			lock (cache)
			{
				TypeLayout layout;
				if (!cache.TryGetValue(type, out layout))
				{
					layout = Create(type);
					cache.Add(type, layout);
				}
				return layout;
			}
		}

		private static TypeLayout Create(Type type)
		{
			var layout = new TypeLayout { Type = type };
			// The collection kinds require a parameterless constructor, public or not, because the
			// reader rebuilds them with Activator.CreateInstance(type, true); without one a
			// collection class is written field by field instead.
			bool hasDefaultConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
			// Order matters: a dictionary that also implements IList is still written as a
			// dictionary.
			if (type.IsArray)
			{
				layout.Kind = Tag.Array;
			}
			else if (!type.IsValueType && hasDefaultConstructor && typeof(IDictionary).IsAssignableFrom(type))
			{
				layout.Kind = Tag.Dictionary;
			}
			else if (!type.IsValueType && hasDefaultConstructor && typeof(IList).IsAssignableFrom(type))
			{
				layout.Kind = Tag.List;
			}
			else if (!type.IsValueType && hasDefaultConstructor && (layout.AddMethod = GenericCollectionAdd(type)) != null)
			{
				// AddMethod was assigned inside the test just above, so collections keep the
				// ICollection<T>.Add they will be filled with.
				layout.Kind = Tag.Collection;
			}
			else
			{
				// Only these object-like layouts get Fields; HasFields and the reader test Fields
				// against null to tell them apart.
				layout.Kind = type.IsValueType ? Tag.Struct : Tag.Object;
				var fields = new List<FieldInfo>();
				var names = new List<string>();
				// Walks from the type down to its bases, stopping before object or ValueType, so
				// derived fields come first.
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						// Delegates, pointers and ref-like fields cannot be stored, and
						// [NonSerialized] fields are excluded on purpose.
						if (field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType) || field.FieldType.IsPointer
							|| field.FieldType == typeof(IntPtr) || field.FieldType == typeof(UIntPtr) || field.FieldType.IsByRefLike)
						{
							continue;
						}
						string name = field.Name;
						// A base field hidden by a same-named derived one gets its declaring class
						// as prefix: if B : A both declare x, B's is "x" and A's is "A.x".
						if (names.Contains(name))
						{
							name = t.Name + "." + name;
						}
						fields.Add(field);
						names.Add(name);
					}
				}
				layout.Fields = fields.ToArray();
				layout.FieldNames = names.ToArray();
			}
			return layout;
		}

		private static MethodInfo GenericCollectionAdd(Type type)
		{
			foreach (Type itf in type.GetInterfaces())
			{
				if (itf.IsGenericType && itf.GetGenericTypeDefinition() == typeof(ICollection<>))
				{
					return itf.GetMethod("Add");
				}
			}
			return null;
		}
	}

	private sealed class GraphWriter
	{
		private readonly BinaryWriter writer;
		/// <summary>
		/// Compared by reference, so two equal but distinct objects are written twice and one
		/// object reached twice is written once.
		/// </summary>
		private readonly Dictionary<object, int> objectIds = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		private readonly Dictionary<Type, int> typeIds = new Dictionary<Type, int>();

		public GraphWriter(BinaryWriter writer)
		{
			this.writer = writer;
		}

		public void WriteValue(object value)
		{
			// Engine objects, delegates, streams and reflection members other than Type all become
			// Null, so such fields read back as null.
			if (value == null || value is UnityEngine.Object || value is Delegate || value is Stream || value is MemberInfo && !(value is Type))
			{
				Put(Tag.Null);
				return;
			}
			Type type = value.GetType();
			// An enum's type code is its underlying type's, so the IsEnum checks fall out of the
			// switch into the enum branch below.
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: if (!type.IsEnum) { Put(Tag.Bool); writer.Write((bool)value); return; } break;
				case TypeCode.Byte: if (!type.IsEnum) { Put(Tag.Byte); writer.Write((byte)value); return; } break;
				case TypeCode.SByte: if (!type.IsEnum) { Put(Tag.SByte); writer.Write((sbyte)value); return; } break;
				case TypeCode.Int16: if (!type.IsEnum) { Put(Tag.Int16); writer.Write((short)value); return; } break;
				case TypeCode.UInt16: if (!type.IsEnum) { Put(Tag.UInt16); writer.Write((ushort)value); return; } break;
				case TypeCode.Int32: if (!type.IsEnum) { Put(Tag.Int32); writer.Write((int)value); return; } break;
				case TypeCode.UInt32: if (!type.IsEnum) { Put(Tag.UInt32); writer.Write((uint)value); return; } break;
				case TypeCode.Int64: if (!type.IsEnum) { Put(Tag.Int64); writer.Write((long)value); return; } break;
				case TypeCode.UInt64: if (!type.IsEnum) { Put(Tag.UInt64); writer.Write((ulong)value); return; } break;
				case TypeCode.Single: Put(Tag.Single); writer.Write((float)value); return;
				case TypeCode.Double: Put(Tag.Double); writer.Write((double)value); return;
				case TypeCode.Decimal: Put(Tag.Decimal); writer.Write((decimal)value); return;
				case TypeCode.Char: Put(Tag.Char); writer.Write((ushort)(char)value); return;
				case TypeCode.String: Put(Tag.String); writer.Write((string)value); return;
				// ToBinary keeps the DateTimeKind, which FromBinary restores.
				case TypeCode.DateTime: Put(Tag.DateTime); writer.Write(((DateTime)value).ToBinary()); return;
			}
			if (type.IsEnum)
			{
				Put(Tag.Enum);
				WriteType(type);
				// Enums are a type index plus a 64-bit number, turned back with Enum.ToObject.
				writer.Write(Convert.ToInt64(value is ulong ? unchecked((long)(ulong)value) : value));
				return;
			}
			if (value is TimeSpan)
			{
				Put(Tag.TimeSpan);
				writer.Write(((TimeSpan)value).Ticks);
				return;
			}
			if (value is Guid)
			{
				Put(Tag.Guid);
				writer.Write(((Guid)value).ToByteArray());
				return;
			}
			if (value is Type)
			{
				Put(Tag.TypeValue);
				WriteType((Type)value);
				return;
			}

			int id;
			// Value types get no id, matching ReadObject, which reserves no slot for Struct.
			if (!type.IsValueType)
			{
				if (objectIds.TryGetValue(value, out id))
				{
					Put(Tag.Reference);
					writer.Write(id);
					return;
				}
				// The id is registered before the contents, so a field pointing back at this
				// object is written as a Reference: if A's field holds A, A gets id 0 and the
				// field writes Reference 0.
				id = objectIds.Count;
				objectIds.Add(value, id);
			}

			if (type.IsArray)
			{
				WriteArray((Array)value, type);
				return;
			}

			TypeLayout layout = TypeLayout.Get(type);
			switch (layout.Kind)
			{
				case Tag.Dictionary:
					{
						var dictionary = (IDictionary)value;
						Put(Tag.Dictionary);
						WriteType(type);
						writer.Write(dictionary.Count);
						foreach (DictionaryEntry entry in dictionary)
						{
							WriteValue(entry.Key);
							WriteValue(entry.Value);
						}
						return;
					}
				case Tag.List:
					{
						var list = (IList)value;
						Put(Tag.List);
						WriteType(type);
						writer.Write(list.Count);
						foreach (object item in list)
						{
							WriteValue(item);
						}
						return;
					}
				case Tag.Collection:
					{
						// Items are gathered first because the count precedes them and IEnumerable
						// gives none.
						var items = new List<object>();
						foreach (object item in (IEnumerable)value)
						{
							items.Add(item);
						}
						Put(Tag.Collection);
						WriteType(type);
						writer.Write(items.Count);
						foreach (object item in items)
						{
							WriteValue(item);
						}
						return;
					}
				default:
					// Object or Struct: type index, then the fields in the order of the layout's
					// field names.
					Put(layout.Kind);
					WriteType(type);
					foreach (FieldInfo field in layout.Fields)
					{
						WriteValue(field.GetValue(value));
					}
					return;
			}
		}

		private void WriteArray(Array array, Type type)
		{
			Type elementType = type.GetElementType();
			// One-dimensional primitive arrays are copied as one block of raw bytes: an int[3]
			// writes 12 bytes after its length.
			if (type.GetArrayRank() == 1 && elementType.IsPrimitive && elementType != typeof(IntPtr) && elementType != typeof(UIntPtr))
			{
				Put(Tag.PrimitiveArray);
				WriteType(elementType);
				writer.Write(array.Length);
				var bytes = new byte[Buffer.ByteLength(array)];
				Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);
				return;
			}
			Put(Tag.Array);
			WriteType(elementType);
			writer.Write(type.GetArrayRank());
			// One length per dimension; the elements then follow in the array's own enumeration
			// order, which is row-major.
			for (int d = 0; d < array.Rank; d++)
			{
				writer.Write(array.GetLength(d));
			}
			foreach (object item in array)
			{
				WriteValue(item);
			}
		}

		/// <summary>
		/// A type index; a type's first use is followed by its name and, for classes and structs
		/// written field by field, the names of its fields.
		/// </summary>
		private void WriteType(Type type)
		{
			int id;
			if (typeIds.TryGetValue(type, out id))
			{
				writer.Write(id);
				return;
			}
			id = typeIds.Count;
			typeIds.Add(type, id);
			writer.Write(id);
			// The full assembly-qualified name is stored, but ResolveType ignores the assembly
			// version when reading.
			writer.Write(type.AssemblyQualifiedName);
			if (HasFields(type))
			{
				TypeLayout layout = TypeLayout.Get(type);
				writer.Write(layout.FieldNames.Length);
				foreach (string name in layout.FieldNames)
				{
					writer.Write(name);
				}
			}
			else
			{
				// -1 marks a type without a field list; the reader then leaves FieldNames null.
				writer.Write(-1);
			}
		}

		/// <summary>
		/// Whether values of the type are written field by field (so its first use lists them).
		/// </summary>
		private static bool HasFields(Type type)
		{
			if (type.IsArray || type.IsPrimitive || type.IsEnum || type.IsInterface || type.IsAbstract || type.IsPointer || type.ContainsGenericParameters
				|| type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
				|| typeof(Type).IsAssignableFrom(type))
			{
				return false;
			}
			return TypeLayout.Get(type).Fields != null;
		}

		private void Put(Tag tag)
		{
			writer.Write((byte)tag);
		}
	}

	private sealed class GraphReader
	{
		private sealed class TypeEntry
		{
			public Type Type;
			public string Name;
			public string[] FieldNames;
			public FieldInfo[] Fields;
		}

		private readonly BinaryReader reader;
		/// <summary>
		/// Objects by id. Each slot is filled when its record starts, in the same order the writer
		/// assigned ids.
		/// </summary>
		private readonly List<object> objects = new List<object>();
		private readonly List<TypeEntry> types = new List<TypeEntry>();

		public GraphReader(BinaryReader reader)
		{
			this.reader = reader;
		}

		public object ReadValue()
		{
			var tag = (Tag)reader.ReadByte();
			switch (tag)
			{
				case Tag.Null: return null;
				case Tag.Bool: return reader.ReadBoolean();
				case Tag.Byte: return reader.ReadByte();
				case Tag.SByte: return reader.ReadSByte();
				case Tag.Int16: return reader.ReadInt16();
				case Tag.UInt16: return reader.ReadUInt16();
				case Tag.Int32: return reader.ReadInt32();
				case Tag.UInt32: return reader.ReadUInt32();
				case Tag.Int64: return reader.ReadInt64();
				case Tag.UInt64: return reader.ReadUInt64();
				case Tag.Single: return reader.ReadSingle();
				case Tag.Double: return reader.ReadDouble();
				case Tag.Decimal: return reader.ReadDecimal();
				case Tag.Char: return (char)reader.ReadUInt16();
				case Tag.String: return reader.ReadString();
				case Tag.DateTime: return DateTime.FromBinary(reader.ReadInt64());
				case Tag.TimeSpan: return new TimeSpan(reader.ReadInt64());
				case Tag.Guid: return new Guid(reader.ReadBytes(16));
				case Tag.Enum:
					{
						TypeEntry entry = ReadType();
						long number = reader.ReadInt64();
						return entry.Type != null && entry.Type.IsEnum ? Enum.ToObject(entry.Type, number) : null;
					}
				case Tag.TypeValue: return ReadType().Type;
				// A slot is reserved before its contents are read, so a circular reference returns
				// the object still being built.
				case Tag.Reference: return objects[reader.ReadInt32()];
				case Tag.PrimitiveArray: return ReadPrimitiveArray();
				case Tag.Array: return ReadArray();
				case Tag.List:
				case Tag.Collection:
					return ReadCollection(tag);
				case Tag.Dictionary: return ReadDictionary();
				case Tag.Object:
				case Tag.Struct:
					return ReadObject(tag);
				default:
					// An unknown tag means the stream is out of step; nothing after it can be
					// trusted, so the read stops here.
					throw new InvalidDataException("unknown record " + (int)tag + " at " + reader.BaseStream.Position);
			}
		}

		private object ReadPrimitiveArray()
		{
			TypeEntry entry = ReadType();
			int length = reader.ReadInt32();
			// The slot is taken before the type check, keeping ids aligned with the writer.
			int id = Reserve();
			if (entry.Type == null)
			{
				throw new InvalidDataException("unknown array element type " + entry.Name);
			}
			Array array = Array.CreateInstance(entry.Type, length);
			byte[] bytes = reader.ReadBytes(Buffer.ByteLength(array));
			Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
			objects[id] = array;
			return array;
		}

		private object ReadArray()
		{
			TypeEntry entry = ReadType();
			int rank = reader.ReadInt32();
			var lengths = new int[rank];
			int total = 1;
			for (int d = 0; d < rank; d++)
			{
				lengths[d] = reader.ReadInt32();
				total *= lengths[d];
			}
			int id = Reserve();
			// With an unknown element type the elements are still read, to move past them, and
			// then dropped.
			Array array = entry.Type != null ? Array.CreateInstance(entry.Type, lengths) : null;
			objects[id] = array;
			var index = new int[rank];
			for (int i = 0; i < total; i++)
			{
				object item = ReadValue();
				if (array != null)
				{
					// Row-major, as the writer's enumeration of the array.
					int rest = i;
					// Turns the flat position into indices, last dimension fastest: lengths {2,3}
					// and i = 4 give index {1,1}.
					for (int d = rank - 1; d >= 0; d--)
					{
						index[d] = rest % lengths[d];
						rest /= lengths[d];
					}
					array.SetValue(Fit(item, entry.Type), index);
				}
			}
			return array;
		}

		private object ReadCollection(Tag tag)
		{
			TypeEntry entry = ReadType();
			int count = reader.ReadInt32();
			int id = Reserve();
			// The true argument lets a non-public parameterless constructor be used, as TypeLayout
			// requires.
			object collection = entry.Type != null ? Activator.CreateInstance(entry.Type, true) : null;
			objects[id] = collection;
			TypeLayout layout = entry.Type != null ? TypeLayout.Get(entry.Type) : null;
			Type itemType = ItemType(entry.Type);
			for (int i = 0; i < count; i++)
			{
				object item = Fit(ReadValue(), itemType);
				if (collection == null)
				{
					continue;
				}
				// Lists use IList.Add; other collections use ICollection<T>.Add by reflection. An
				// item Fit turned into null is still added.
				if (tag == Tag.List && collection is IList)
				{
					((IList)collection).Add(item);
				}
				else if (layout.AddMethod != null)
				{
					layout.AddMethod.Invoke(collection, new object[] { item });
				}
			}
			return collection;
		}

		private object ReadDictionary()
		{
			TypeEntry entry = ReadType();
			int count = reader.ReadInt32();
			int id = Reserve();
			var dictionary = entry.Type != null ? Activator.CreateInstance(entry.Type, true) as IDictionary : null;
			objects[id] = dictionary;
			Type[] arguments = DictionaryTypes(entry.Type);
			for (int i = 0; i < count; i++)
			{
				// Keys and values are fitted to the dictionary's generic arguments. Null keys are
				// dropped, and for a repeated key the last value wins.
				object key = Fit(ReadValue(), arguments[0]);
				object value = Fit(ReadValue(), arguments[1]);
				if (dictionary != null && key != null)
				{
					dictionary[key] = value;
				}
			}
			return dictionary;
		}

		private object ReadObject(Tag tag)
		{
			TypeEntry entry = ReadType();
			// Only types written field by field carry a field list, so an Object or Struct record
			// without one cannot be read.
			if (entry.FieldNames == null)
			{
				throw new InvalidDataException("no field list for " + entry.Name);
			}
			int id = tag == Tag.Object ? Reserve() : -1;
			// No constructor or field initializer runs; fields absent from the data keep zero or
			// null.
			object value = entry.Type != null ? RuntimeHelpers.GetUninitializedObject(entry.Type) : null;
			if (id >= 0)
			{
				objects[id] = value;
			}
			for (int i = 0; i < entry.FieldNames.Length; i++)
			{
				object fieldValue = ReadValue();
				FieldInfo field = entry.Fields != null ? entry.Fields[i] : null;
				if (value != null && field != null)
				{
					object fitted = Fit(fieldValue, field.FieldType);
					// A null result is not stored in a non-nullable value-type field, which keeps
					// its default instead of throwing.
					if (fitted != null || !field.FieldType.IsValueType || Nullable.GetUnderlyingType(field.FieldType) != null)
					{
						field.SetValue(value, fitted);
					}
				}
			}
			return value;
		}

		private int Reserve()
		{
			objects.Add(null);
			return objects.Count - 1;
		}

		private TypeEntry ReadType()
		{
			int id = reader.ReadInt32();
			// A known index returns its entry; a new type must take exactly the next index, as the
			// writer numbers them.
			if (id < types.Count)
			{
				return types[id];
			}
			if (id != types.Count)
			{
				throw new InvalidDataException("type index out of order");
			}
			var entry = new TypeEntry { Name = reader.ReadString() };
			types.Add(entry);
			int fieldCount = reader.ReadInt32();
			if (fieldCount >= 0)
			{
				entry.FieldNames = new string[fieldCount];
				for (int i = 0; i < fieldCount; i++)
				{
					entry.FieldNames[i] = reader.ReadString();
				}
			}
			entry.Type = ResolveType(entry.Name);
			if (entry.Type != null && entry.FieldNames != null)
			{
				TypeLayout layout = TypeLayout.Get(entry.Type);
				// The stored type was written field by field but now has another layout, such as a
				// collection, so its values are skipped.
				if (layout.Fields == null)
				{
					entry.Type = null;
				}
				else
				{
					entry.Fields = new FieldInfo[fieldCount];
					for (int i = 0; i < fieldCount; i++)
					{
						// Fields are matched by name: stored fields the type no longer has map to
						// null and their values are read and dropped.
						int index = Array.IndexOf(layout.FieldNames, entry.FieldNames[i]);
						entry.Fields[i] = index >= 0 ? layout.Fields[index] : null;
					}
				}
			}
			if (entry.Type == null)
			{
				UnityEngine.Debug.LogWarning("BinarySerialization: type " + entry.Name + " not found; its values are skipped");
			}
			return entry;
		}

		private static Type ItemType(Type collectionType)
		{
			if (collectionType == null)
			{
				return typeof(object);
			}
			foreach (Type itf in collectionType.GetInterfaces())
			{
				if (itf.IsGenericType && itf.GetGenericTypeDefinition() == typeof(ICollection<>))
				{
					return itf.GetGenericArguments()[0];
				}
			}
			return typeof(object);
		}

		private static Type[] DictionaryTypes(Type dictionaryType)
		{
			if (dictionaryType != null)
			{
				foreach (Type itf in dictionaryType.GetInterfaces())
				{
					if (itf.IsGenericType && itf.GetGenericTypeDefinition() == typeof(IDictionary<,>))
					{
						return itf.GetGenericArguments();
					}
				}
			}
			return new Type[] { typeof(object), typeof(object) };
		}

		/// <summary>
		/// The value as the slot's type: numbers convert between numeric types and to enums;
		/// a value that cannot fit gives null.
		/// </summary>
		private static object Fit(object value, Type slotType)
		{
			if (value == null || slotType == null)
			{
				return value;
			}
			// A Nullable slot is filled through its underlying type, so a stored Int32 fits an
			// int? field.
			Type target = Nullable.GetUnderlyingType(slotType) ?? slotType;
			if (target.IsInstanceOfType(value))
			{
				return value;
			}
			try
			{
				// An Int32 of 5 in an enum field becomes that enum's value 5; an Int32 in a long
				// field converts through ChangeType; a string that cannot be parsed throws, is
				// caught and gives null.
				if (target.IsEnum && (value is IConvertible))
				{
					return Enum.ToObject(target, Convert.ToInt64(value));
				}
				if (target.IsPrimitive && value is IConvertible)
				{
					return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
	}

	/// <summary>
	/// Failed lookups are cached too, as null, so each unknown name is resolved only once.
	/// </summary>
	private static readonly Dictionary<string, Type> resolvedTypes = new Dictionary<string, Type>();

	/// <summary>
	/// The type by its assembly-qualified name, ignoring assembly versions; a type whose assembly
	/// was renamed is found by its full name among the loaded assemblies.
	/// </summary>
	private static Type ResolveType(string name)
	{
		lock (resolvedTypes)
		{
			Type type;
			if (resolvedTypes.TryGetValue(name, out type))
			{
				return type;
			}
			try
			{
				// The resolver overload sends assembly and type lookup through the two methods
				// below instead of the default strict match.
				type = Type.GetType(name, FindAssembly, FindType, false);
			}
			catch (Exception)
			{
				type = null;
			}
			resolvedTypes[name] = type;
			return type;
		}
	}

	private static Assembly FindAssembly(AssemblyName name)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			// Assemblies are matched by simple name, so version, culture and key in the stored
			// name do not matter.
			if (assembly.GetName().Name == name.Name)
			{
				return assembly;
			}
		}
		try
		{
			// Loads by simple name only when no loaded assembly has that name.
			return Assembly.Load(new AssemblyName(name.Name));
		}
		catch (Exception)
		{
			return null;
		}
	}

	private static Type FindType(Assembly assembly, string fullName, bool ignoreCase)
	{
		Type type = assembly != null ? assembly.GetType(fullName, false, ignoreCase) : null;
		if (type != null)
		{
			return type;
		}
		// Then the calling and core assemblies, then every loaded assembly, so a type moved to
		// another assembly is still found by its full name.
		type = Type.GetType(fullName, false, ignoreCase);
		if (type != null)
		{
			return type;
		}
		foreach (Assembly candidate in AppDomain.CurrentDomain.GetAssemblies())
		{
			type = candidate.GetType(fullName, false, ignoreCase);
			if (type != null)
			{
				return type;
			}
		}
		return null;
	}
}
