/*
 * A stored procedure; the name-and-schema constructor sets both properties directly, and Clone
 * copies through the base chain, which carries Text and Schema.
 */
namespace TELLAVEL.Databases.Objects;

public class StoredProc : ProgObjectBase
{
    public StoredProc()
    {
    }

    public StoredProc(string name, Schema schema = null) => (Name, Schema) = (name, schema);

    public StoredProc(StoredProc source) : base(source)
    {
    }

    public override object Clone() => new StoredProc(this);
}
