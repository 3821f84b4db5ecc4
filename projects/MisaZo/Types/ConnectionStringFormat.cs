/*
 * Names the keys used to write each part of a connection string and, for each part, the
 * alternative key names accepted when reading one. Default is a shared instance with the built-in
 * names.
 */
namespace MisaZo.Types;

using System.Collections.Generic;

public class ConnectionStringFormat
{
  public ConnectionStringFormat()
  {
    Server = "Server";
    Database = "Database";
    // Unlike the other properties, this holds a whole key=value pair rather than a key name.
    WindowsAuth = "Trusted_Connection=True";
    Username = "User ID";
    Password = "Password";
    ApplicationName = "Application Name";
    Timeout = "Connect Timeout";

    // The option arrays copy the property values at construction, so setting Server later does not
    // change ServerOptions.
    ServerOptions = new[] { Server, "Data Source" };
    DatabaseOptions = new[] { Database, "Initial Catalog" };
    WindowsAuthOptions = new[] { WindowsAuth, @"Integrated Security=SSPI" };
    UsernameOptions = new[] { Username };
    PasswordOptions = new[] { Password };
    ApplicationNameOptions = new[] { ApplicationName };
  }

  /// <summary>
  /// One shared mutable instance; any change to its properties is seen wherever Default is read.
  /// </summary>
  public static readonly ConnectionStringFormat Default = new();

  public string Server { get; set; }
  public string Database { get; set; }
  public string WindowsAuth { get; set; }
  public string Username { get; set; }
  public string Password { get; set; }
  public string ApplicationName { get; set; }
  public string Timeout { get; set; }

  public IEnumerable<string> ServerOptions { get; set; }
  public IEnumerable<string> DatabaseOptions { get; set; }
  public IEnumerable<string> WindowsAuthOptions { get; set; }
  public IEnumerable<string> UsernameOptions { get; set; }
  public IEnumerable<string> PasswordOptions { get; set; }
  public IEnumerable<string> ApplicationNameOptions { get; set; }
}
