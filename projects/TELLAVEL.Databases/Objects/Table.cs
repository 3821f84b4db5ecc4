/*
 * A table with its columns, constraints, indexes, incoming foreign keys and optional identity. The
 * copy constructor rebuilds every list with copied members, but the copies still refer to the
 * source's Table and Column objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELLAVEL.Databases.Objects;

public class Table : SecureObjectBase
{
    public Table()
    {
        Columns = new List<Column>();
        Constraints = new List<ConstraintBase>();
        Indexes = new List<Index>();
        IncomingForeignKeys = new List<ForeignKeyConstraint>();
    }

    public Table(string name, Schema schema = null) : this() => (Name, Schema) = (name, schema);

    public Table(Table source) : base(source)
    {
        // Copied columns keep Table pointing at the source table, because TableObjectBase copies
        // that reference.
        Columns = source.Columns.Select(c => new Column(c)).ToList();
        // Each constraint clones itself through its virtual Clone, so the copies keep their
        // concrete subclass.
        Constraints = source.Constraints.Select(c => c.Clone()).ToList();
        Indexes = source.Indexes.Select(i => new Index(i)).ToList();
        IncomingForeignKeys = source.IncomingForeignKeys.Select(fk => new ForeignKeyConstraint(fk)).ToList();
        // Identity is copied only when present, and its Column still points at the source's
        // column, not at the matching copy.
        if (source.Identity != null) Identity = new Identity(source.Identity);
    }

    public Identity Identity { get; set; }

    public IList<Column> Columns { get; set; }

    public IList<ConstraintBase> Constraints { get; set; }

    public IList<Index> Indexes { get; set; }

    public IList<ForeignKeyConstraint> IncomingForeignKeys { get; private set; }
}
