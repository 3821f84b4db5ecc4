/*
 * Holds the parts of a database connection as settable properties, with a copy constructor, a
 * display string and value equality. Equals and GetHashCode compare server, instance, database and
 * user name without regard to case in the current culture, and treat a null Instance the same as
 * an empty one. They compare credentials only when AuthType is not OS. ApplicationName and Timeout
 * take no part in equality.
 */
namespace MisaZo.Types;

using System;

public class ConnectionString : Interfaces.ICloneable<ConnectionString>
{
  public ConnectionString()
  {
  }

  public ConnectionString(ConnectionString source)
  {
    Server = source.Server;
    Instance = source.Instance;
    Database = source.Database;
    AuthType = source.AuthType;
    Username = source.Username;
    Password = source.Password;
    ApplicationName = source.ApplicationName;
    // Timeout is not cloned
  }

  public string Server { get; set; }
  public string Instance { get; set; }
  public string Database { get; set; }
  public Enums.DatabaseAuthType AuthType { get; set; }
  public string Username { get; set; }
  public string Password { get; set; }
  public string ApplicationName { get; set; }
  public TimeSpan? Timeout { get; set; }

  /// <summary>
  /// Example: Server "db1", Instance "sql", Database "Sales", DBLogin with Username "u1" gives
  /// db1\sql.Sales (u1). Any other AuthType shows "OS auth." in place of the user name.
  /// </summary>
  public override string ToString() => Server + (Instance != null ? @"\" + Instance : "") + "." + Database +
    " (" + (AuthType == Enums.DatabaseAuthType.DBLogin ? Username : "OS auth.") + ")";

  public override bool Equals(object obj)
    => Equals(obj as ConnectionString);

  /// <summary>
  /// Checks run in order: server, then instance (null counts as ""), database and auth type. With
  /// OS auth the result is true without looking at credentials. Otherwise the username is compared
  /// ignoring case and the password is compared exactly, case included.
  /// </summary>
  public virtual bool Equals(ConnectionString obj)
    => (obj == null || !string.Equals(Server, obj.Server, StringComparison.CurrentCultureIgnoreCase)) ? false :
      !string.Equals((Instance ?? ""), (obj.Instance ?? ""), StringComparison.CurrentCultureIgnoreCase) ||
        !string.Equals(Database, obj.Database, StringComparison.CurrentCultureIgnoreCase) || AuthType != obj.AuthType ? false :
      AuthType == Enums.DatabaseAuthType.OS ? true :
        string.Equals(Username, obj.Username, StringComparison.CurrentCultureIgnoreCase) &&
        string.Equals(Password, obj.Password);

  /// <summary>
  /// XORs the hashes of the same fields Equals compares, using the same case-insensitive comparer,
  /// so equal values hash alike. Null server, database, username and password are skipped. The
  /// password uses the ordinary string hash to match its case-sensitive comparison.
  /// </summary>
  public override int GetHashCode()
  {
    StringComparer comparer = StringComparer.CurrentCultureIgnoreCase;
    int hash = 293847883;
    if (Server != null) hash ^= comparer.GetHashCode(Server);
    hash ^= comparer.GetHashCode(Instance ?? "");
    if (Database != null) hash ^= comparer.GetHashCode(Database);
    hash ^= AuthType.GetHashCode();
    if (AuthType != Enums.DatabaseAuthType.OS)
    {
      if (Username != null) hash ^= comparer.GetHashCode(Username);
      if (Password != null) hash ^= Password.GetHashCode();
    }
    return hash;
  }

  public ConnectionString Clone() => new ConnectionString(this);
}
