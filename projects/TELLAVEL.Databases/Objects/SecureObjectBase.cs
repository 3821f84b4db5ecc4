/*
 * A schema-scoped object that carries create and alter audit info; a copy gets a new Schema built
 * from the source's, and its Create and Alter values are assigned from the source.
 */
using System;
using TELLAVEL.Entities;

namespace TELLAVEL.Databases.Objects;

public class SecureObjectBase : ObjectBase
{
    public SecureObjectBase()
    {
    }

    public SecureObjectBase(string name, Schema schema = null) : this() => (Name, Schema) = (name, schema);

    public SecureObjectBase(SecureObjectBase obj) : base(obj) =>
        (Schema, Create, Alter) = (obj.Schema != null ? new Schema(obj.Schema) : null, obj.Create, obj.Alter);

    public Schema Schema { get; set; }

    public AuditInfoPartUsername Create { get; set; }

    public AuditInfoPartUsername Alter { get; set; }

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Routes the base equality through the schema-aware overload, so comparing against a plain
    /// ObjectBase casts to null and fails.
    /// </summary>
    public override bool Equals(ObjectBase<int> obj) =>
        Equals(obj as SecureObjectBase);

    /// <summary>
    /// Schema is ignored when either side has none: a table Orders with no schema equals a table
    /// Orders in schema dbo when both lack ids.
    /// </summary>
    public virtual bool Equals(SecureObjectBase obj) =>
        base.Equals(obj) && (Schema == null || obj.Schema == null || Equals(Schema, obj.Schema));
}
