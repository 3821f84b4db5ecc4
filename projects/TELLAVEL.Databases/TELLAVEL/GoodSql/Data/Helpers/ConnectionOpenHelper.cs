using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Helpers;

/// <summary> How every connection of the data layer is opened; the program sets these (to open with its credentials). </summary>
public static class ConnectionOpenHelper
{
    /// <summary>
    /// The default only opens the connection and ignores the connection string; Base opens every
    /// connection through these two.
    /// </summary>
    public static Action<ConnectionString, IDbConnection> OpenConnectionAction { get; set; } = (connectionString, connection) => connection.Open();

    /// <summary>
    /// The synchronous and asynchronous actions are separate; replacing one leaves the other as it
    /// was.
    /// </summary>
    public static Func<ConnectionString, DbConnection, Task> OpenConnectionActionAsync { get; set; } = (connectionString, connection) => connection.OpenAsync();
}
