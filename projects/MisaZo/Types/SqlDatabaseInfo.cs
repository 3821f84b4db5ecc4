using System;

namespace MisaZo.Types
{
	/// <summary>
	/// Represents basic information about an SQL database.
	/// </summary>
	public class SqlDatabaseInfo
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SqlDatabaseInfo"/> is system.
		/// </summary>
		/// <value>
		///   <c>true</c> if system; otherwise, <c>false</c>.
		/// </value>
		public bool System { get; set; }

		public override bool Equals(object obj)
		{
			return Equals(obj as SqlDatabaseInfo);
		}

		public bool Equals(SqlDatabaseInfo obj)
		{
			if (obj == null) return false;
			// Only Name decides equality, ignoring case under the current culture; System is
			// ignored.
			return string.Equals(Name, obj.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			var res = 0;
			// Uses the same comparer as Equals, so names differing only in case hash alike; a null
			// Name hashes to 0.
			if (Name != null) res ^= StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);
			return res;
		}
	}
}
