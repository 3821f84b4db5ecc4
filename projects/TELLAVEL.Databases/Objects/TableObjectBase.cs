/*
 * Base for objects that belong to a table; a copy refers to the same Table object as its source.
 */
namespace TELLAVEL.Databases.Objects;

public abstract class TableObjectBase : ObjectBase
{
    public TableObjectBase()
    {
    }

    public TableObjectBase(TableObjectBase source) : base(source) => Table = source.Table;

    public Table Table { get; set; }
}
