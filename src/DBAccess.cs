using System;
using System.Collections;
using System.Globalization;
using System.Text;
using SQLite;

/// <summary>
/// A small SQLite helper over sqlite-net. Selects return rows as ArrayLists whose values follow
/// the columns' declared types: INT → long, FLOAT/REAL → double, BOOLEAN → bool, DATETIME →
/// DateTime, TEXT → string. Values given to inserts and deletes go in as parameters; where
/// clauses are the caller's SQL.
/// </summary>
public class DBAccess
{
	private SQLiteConnection connection;

	/// <summary>
	/// Opens (creating if missing) the database file.
	/// </summary>
	public void OpenDB(string path)
	{
		CloseDB();
		connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, false);
	}

	public void CloseDB()
	{
		if (connection != null)
		{
			connection.Close();
			connection = null;
		}
	}

	/// <summary>
	/// Creates the table with the given column definitions unless it exists.
	/// </summary>
	public void CreateTableFields(string table, string[] columnDefinitions)
	{
		Connection.Execute("CREATE TABLE IF NOT EXISTS " + Quote(table) + " (" + string.Join(", ", columnDefinitions) + ")");
	}

	/// <summary>
	/// Inserts one row with values for the named columns; returns the new row id (a long).
	/// </summary>
	public object InsertIntoSpecific(string table, string[] fields, object[] values)
	{
		if (fields.Length != values.Length)
		{
			throw new ArgumentException("InsertIntoSpecific: " + fields.Length + " fields but " + values.Length + " values");
		}
		var sql = new StringBuilder("INSERT INTO ").Append(Quote(table)).Append(" (");
		for (int i = 0; i < fields.Length; i++)
		{
			sql.Append(i > 0 ? ", " : string.Empty).Append(Quote(fields[i]));
		}
		sql.Append(") VALUES (");
		for (int i = 0; i < fields.Length; i++)
		{
			sql.Append(i > 0 ? ", ?" : "?");
		}
		sql.Append(")");
		Connection.Execute(sql.ToString(), values);
		return SQLite3.LastInsertRowid(Connection.Handle);
	}

	/// <summary>
	/// Deletes the rows whose column equals the value.
	/// </summary>
	public int DeleteRows(string table, string column, string value)
	{
		return Connection.Execute("DELETE FROM " + Quote(table) + " WHERE " + Quote(column) + " = ?", value);
	}

	/// <summary>
	/// The named columns of the rows matching the where clause, in the given order (both SQL; the
	/// order may be empty).
	/// </summary>
	public ArrayList SelectWhere2D(string table, string[] fields, string whereClause, string orderBy)
	{
		var sql = new StringBuilder("SELECT ");
		for (int i = 0; i < fields.Length; i++)
		{
			sql.Append(i > 0 ? ", " : string.Empty).Append(Quote(fields[i]));
		}
		sql.Append(" FROM ").Append(Quote(table));
		if (!string.IsNullOrEmpty(whereClause))
		{
			sql.Append(" WHERE ").Append(whereClause);
		}
		if (!string.IsNullOrEmpty(orderBy))
		{
			sql.Append(" ORDER BY ").Append(orderBy);
		}
		return Select(sql.ToString());
	}

	/// <summary>
	/// Every row and column of the table, in row id order.
	/// </summary>
	public ArrayList ReadFullTable(string table)
	{
		return Select("SELECT * FROM " + Quote(table) + " ORDER BY rowid");
	}

	/// <summary>
	/// The number of rows (a long), of those matching the where clause when one is given.
	/// </summary>
	public object GetCount(string table, string whereClause = null)
	{
		string sql = "SELECT COUNT(*) FROM " + Quote(table) + (string.IsNullOrEmpty(whereClause) ? string.Empty : " WHERE " + whereClause);
		return Connection.ExecuteScalar<long>(sql);
	}

	/// <summary>
	/// The id last given to a row of the table (a long; 0 when none was).
	/// </summary>
	public object GetLastInsertedID(string table)
	{
		long id = 0;
		try
		{
			id = Connection.ExecuteScalar<long>("SELECT seq FROM sqlite_sequence WHERE name = ?", table);
		}
		catch (SQLiteException)
		{
			// No AUTOINCREMENT table in this database yet.
		}
		if (id == 0)
		{
			id = Connection.ExecuteScalar<long>("SELECT IFNULL(MAX(rowid), 0) FROM " + Quote(table));
		}
		return id;
	}

	private SQLiteConnection Connection
	{
		get
		{
			if (connection == null)
			{
				throw new InvalidOperationException("DBAccess: the database is not open");
			}
			return connection;
		}
	}

	private ArrayList Select(string sql)
	{
		var rows = new ArrayList();
		SQLitePCL.sqlite3_stmt statement = SQLite3.Prepare2(Connection.Handle, sql);
		try
		{
			int columns = SQLite3.ColumnCount(statement);
			var declaredTypes = new string[columns];
			for (int i = 0; i < columns; i++)
			{
				declaredTypes[i] = SQLitePCL.raw.sqlite3_column_decltype(statement, i).utf8_to_string();
			}
			SQLite3.Result result;
			while ((result = SQLite3.Step(statement)) == SQLite3.Result.Row)
			{
				var row = new ArrayList(columns);
				for (int i = 0; i < columns; i++)
				{
					row.Add(ReadColumn(statement, i, declaredTypes[i]));
				}
				rows.Add(row);
			}
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, SQLite3.GetErrmsg(Connection.Handle));
			}
		}
		finally
		{
			SQLite3.Finalize(statement);
		}
		return rows;
	}

	private static object ReadColumn(SQLitePCL.sqlite3_stmt statement, int index, string declaredType)
	{
		SQLite3.ColType storage = SQLite3.ColumnType(statement, index);
		if (storage == SQLite3.ColType.Null)
		{
			return null;
		}
		string type = (declaredType ?? string.Empty).ToUpperInvariant();
		if (type.Contains("BOOL"))
		{
			return storage == SQLite3.ColType.Text ? ParseBool(SQLite3.ColumnString(statement, index)) : SQLite3.ColumnInt64(statement, index) != 0;
		}
		if (type.Contains("DATE") || type.Contains("TIME"))
		{
			if (storage == SQLite3.ColType.Text)
			{
				return DateTime.Parse(SQLite3.ColumnString(statement, index), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
			}
			return new DateTime(SQLite3.ColumnInt64(statement, index));
		}
		if (type.Contains("INT"))
		{
			return SQLite3.ColumnInt64(statement, index);
		}
		if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB") || type.Contains("NUMERIC") || type.Contains("DECIMAL"))
		{
			return SQLite3.ColumnDouble(statement, index);
		}
		switch (storage)
		{
			case SQLite3.ColType.Integer: return SQLite3.ColumnInt64(statement, index);
			case SQLite3.ColType.Float: return SQLite3.ColumnDouble(statement, index);
			case SQLite3.ColType.Blob: return SQLite3.ColumnBlob(statement, index);
			default: return SQLite3.ColumnString(statement, index);
		}
	}

	private static bool ParseBool(string text)
	{
		long number;
		if (long.TryParse(text, out number))
		{
			return number != 0;
		}
		return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
	}

	private static string Quote(string identifier)
	{
		return "\"" + identifier.Replace("\"", "\"\"") + "\"";
	}
}
