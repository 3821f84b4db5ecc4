/*
 * Holds the connection settings for a linked server: provider, data source, database name, login
 * and two RPC switches; the copy constructor carries every one of them over.
 */
namespace TELLAVEL.Databases.Objects;

public class LinkedServer : ObjectBase
{
    public LinkedServer()
    {
    }

    public LinkedServer(string name) : base(name)
    {
    }

    public LinkedServer(LinkedServer source) : base(source)
    {
        Provider = source.Provider;
        DataSource = source.DataSource;
        DatabaseName = source.DatabaseName;
        Username = source.Username;
        // The password is a plain string and is copied as such, so every copy carries the
        // credential.
        Password = source.Password;
        RpcOutEnabled = source.RpcOutEnabled;
        RpcEnabled = source.RpcEnabled;
    }

    public string Provider { get; set; }

    public string DataSource { get; set; }

    public string DatabaseName { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public bool RpcOutEnabled { get; set; }

    public bool RpcEnabled { get; set; }
}
