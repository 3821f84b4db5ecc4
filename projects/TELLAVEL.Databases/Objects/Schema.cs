/*
 * A schema that may belong to a database; a bare string converts implicitly to a Schema of that
 * name, and a copy shares the Database object.
 */
namespace TELLAVEL.Databases.Objects;

public class Schema : ObjectBase
{
    public static implicit operator Schema(string name)
    {
        return new Schema(name);
    }

    public Schema()
    {
    }

    public Schema(string name, Database database = null) => (Name, Database) = (name, database);

    public Schema(Schema source) : base(source) => Database = source.Database;

    public Database Database { get; set; }
}
