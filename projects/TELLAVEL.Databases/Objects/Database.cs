/*
 * A database that a bare string converts to implicitly; it may point to a linked server, and a
 * copy shares that LinkedServer object with its source.
 */
namespace TELLAVEL.Databases.Objects;

public class Database : ObjectBase
{
    public static implicit operator Database(string name)
    {
        return new Database(name);
    }

    public Database()
    {
    }

    public Database(string name) => Name = name;

    public Database(Database source) : base(source) => Server = source.Server;

    public LinkedServer Server { get; set; }
}
