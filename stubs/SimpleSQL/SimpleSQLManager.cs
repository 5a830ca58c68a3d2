// Stand-in for SimpleSQL: SimpleSQLManager, a scene component that opens a SQLite database (over sqlite-net).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SQLite;
using UnityEngine;

namespace SimpleSQL
{
	/// <summary>
	/// Holds one SQLite database, opened on first use: a working copy named workingName in
	/// Application.persistentDataPath, first filled from databaseFile when one is set.
	/// </summary>
	public class SimpleSQLManager : MonoBehaviour
	{
		/// <summary>The database shipped with the app (optional; copied to the working file).</summary>
		public TextAsset databaseFile;
		public bool overwriteIfExists = false;
		public bool changeWorkingName = false;
		public string workingName = "SimpleSQL.db";

		SQLiteConnection connection;
		readonly HashSet<Type> mapped = new HashSet<Type>();

		/// <summary>Full path of the working database file.</summary>
		public string DatabasePath
		{
			get
			{
				string name = changeWorkingName && !string.IsNullOrEmpty(workingName) ? workingName
					: (databaseFile != null && !string.IsNullOrEmpty(databaseFile.name) ? databaseFile.name + ".bytes" : workingName);
				return Path.Combine(Application.persistentDataPath, name);
			}
		}

		SQLiteConnection Connection
		{
			get
			{
				if (connection == null)
				{
					string path = DatabasePath;
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
					if (databaseFile != null && databaseFile.bytes != null && (overwriteIfExists || !File.Exists(path)))
					{
						File.WriteAllBytes(path, databaseFile.bytes);
					}
					connection = new SQLiteConnection(path);
				}
				return connection;
			}
		}

		/// <summary>
		/// Tells sqlite-net about a row type before its first use: a property named Id marked
		/// [PrimaryKey] (and [AutoIncrement]) is the table's key.
		/// </summary>
		SQLiteConnection For(Type type)
		{
			SQLiteConnection db = Connection;
			if (mapped.Add(type))
			{
				db.GetMapping(type, FlagsFor(type));
			}
			return db;
		}

		static CreateFlags FlagsFor(Type type)
		{
			CreateFlags flags = CreateFlags.None;
			foreach (var property in type.GetProperties())
			{
				// In this stub only a property named Id, in any case, becomes the key, while
				// SimpleSQL honours [PrimaryKey] and [AutoIncrement] on a property of any name.
				if (Attribute.IsDefined(property, typeof(PrimaryKeyAttribute)) && string.Equals(property.Name, "Id", StringComparison.OrdinalIgnoreCase))
				{
					flags |= CreateFlags.ImplicitPK;
					if (Attribute.IsDefined(property, typeof(AutoIncrementAttribute)))
					{
						flags |= CreateFlags.AutoIncPK;
					}
				}
			}
			return flags;
		}

		SQLiteConnection For<T>()
		{
			return For(typeof(T));
		}

		protected virtual void Awake()
		{
		}

		protected virtual void OnApplicationQuit()
		{
			Close();
		}

		protected virtual void OnDestroy()
		{
			Close();
		}

		public List<T> Query<T>(string sql, params object[] args) where T : new()
		{
			return For<T>().Query<T>(sql, args);
		}

		public T QueryFirstRecord<T>(out bool recordExists, string sql, params object[] args) where T : new()
		{
			List<T> rows = For<T>().Query<T>(sql, args);
			recordExists = rows.Count > 0;
			return recordExists ? rows[0] : default(T);
		}

		public int Execute(string sql, params object[] args)
		{
			return Connection.Execute(sql, args);
		}

		public T ExecuteScalar<T>(string sql, params object[] args)
		{
			return Connection.ExecuteScalar<T>(sql, args);
		}

		public int CreateTable<T>()
		{
			return (int)For<T>().CreateTable(typeof(T), FlagsFor(typeof(T)));
		}

		public TableQuery<T> Table<T>() where T : new()
		{
			return For<T>().Table<T>();
		}

		public int Insert(object obj)
		{
			return For(obj.GetType()).Insert(obj);
		}

		public int InsertAll(IEnumerable objects)
		{
			foreach (object obj in objects)
			{
				For(obj.GetType());
			}
			return Connection.InsertAll(objects);
		}

		public int Update(object obj)
		{
			return For(obj.GetType()).Update(obj);
		}

		public int UpdateAll(IEnumerable objects)
		{
			foreach (object obj in objects)
			{
				For(obj.GetType());
			}
			return Connection.UpdateAll(objects);
		}

		public int Delete(object obj)
		{
			return For(obj.GetType()).Delete(obj);
		}

		public int Delete<T>(object primaryKey)
		{
			return For<T>().Delete<T>(primaryKey);
		}

		public void BeginTransaction()
		{
			Connection.BeginTransaction();
		}

		public void Commit()
		{
			Connection.Commit();
		}

		public void Rollback()
		{
			Connection.Rollback();
		}

		public void Close()
		{
			if (connection != null)
			{
				connection.Close();
				connection = null;
				mapped.Clear();
			}
		}
	}
}
