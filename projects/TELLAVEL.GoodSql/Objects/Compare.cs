using MisaZo.Types;

namespace TELLAVEL.GoodSql.Objects
{
	/// <summary> A schema comparison, as a .gsqlsc file keeps it: the side to make the other like (Left), the side changed (Right), and how scripts are written. </summary>
	public class Compare
	{
		/// <summary> One side of a comparison. </summary>
		public abstract class Side
		{
		}

		/// <summary> A database on a server. </summary>
		public class DatabaseSide : Side
		{
			/// <summary> The server, login and database. </summary>
			public ConnectionString ConnectionString { get; set; } = new ConnectionString();

			/// <summary>
			/// For server "srv", instance "SQL1" and database "Db" this gives "srv\SQL1.Db". With
			/// no instance it gives "srv.Db".
			/// </summary>
			public override string ToString() => ConnectionString.Server + (string.IsNullOrEmpty(ConnectionString.Instance) ? "" : "\\" + ConnectionString.Instance) + "." + ConnectionString.Database;
		}

		/// <summary>
		/// Both sides start as empty database sides, so a new comparison has connection strings
		/// ready to fill.
		/// </summary>
		public Side Left { get; set; } = new DatabaseSide();

		public Side Right { get; set; } = new DatabaseSide();

		/// <summary>
		/// Each comparison carries its own options, separate from the ones in Settings.
		/// </summary>
		public TableCreateOptions TableCreateOptions { get; set; } = new TableCreateOptions();

		public TableCompareOptions TableCompareOptions { get; set; } = new TableCompareOptions();
	}
}
