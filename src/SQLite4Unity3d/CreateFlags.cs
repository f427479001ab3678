using System;
using System.Linq.Expressions;
using Sqlite3 = Sqlite3Unity3d;
using UnityEngine;

namespace SQLite4Unity3d
{
    [Flags]
	public enum CreateFlags
	{
		None =  0,
		ImplicitPK = 1,			// create a primary key for field with ColumnAttribute("__id")
		ImplicitIndex = 2,		// create an index for fields with column name ending with "Id"
		/// <summary>
		/// Equals ImplicitPK | ImplicitIndex, that is, 1 | 2 = 3.
		/// </summary>
		AllImplicit = 3,		// do both above

		/// <summary>
		/// Has its own bit (4), so it combines with the flags above.
		/// </summary>
		AutoIncPK = 4         // force PK field to be auto inc
	}
}
