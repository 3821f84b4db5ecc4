using System.Collections.Generic;
using TELLAVEL.Databases.Objects;
using MisaZo.Enums;

namespace TELLAVEL.GoodSql.Objects;

/// <summary> A server login. </summary>
public class User : ObjectBase
{
    public DatabaseAuthType AuthType { get; set; }

    public string Password { get; set; }

    /// <summary> The database the login starts in; master unless one is chosen, as on SQL Server. </summary>
    public Database DefaultDatabase { get; set; } = new Database("master");

    /// <summary>
    /// Starts empty, not null.
    /// </summary>
    public IList<Role> Roles { get; set; } = new List<Role>();
}

/// <summary> A server role. </summary>
public class Role : ObjectBase
{
}
