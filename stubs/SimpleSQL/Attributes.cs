// Stand-in for SimpleSQL: the table attributes that src puts on its rows.
using System;

namespace SimpleSQL
{
	/// <summary>The row's key (sqlite-net is told through its implicit "Id" key, see SimpleSQLManager).</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AutoIncrementAttribute : Attribute
	{
	}
}
