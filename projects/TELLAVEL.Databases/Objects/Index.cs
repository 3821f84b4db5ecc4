/*
 * Describes a table index: its key columns with sort directions, its included columns, type, style
 * and filter. Column entries wrap Column objects, and entry equality goes through Column's own
 * equality. The Type setter folds the plain clustered and nonclustered kinds into their unique
 * forms, and the obsolete Unique, PrimaryKey and UniqueConstraint flags read and write through
 * Type and Style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Enums;
using MisaZo.Helpers;

namespace TELLAVEL.Databases.Objects;

public class Index : TableObjectBase
{
    private IndexType _type;

    public Index()
    {
        // Assigned through the Type setter, so the default passes through the same normalization
        // as any later assignment.
        Type = IndexType.NonClusteredUnique;
        Columns = new List<IndexedColumn>();
        IncludedColumns = new List<IncludedColumn>();
    }

    public Index(Index source) : base(source)
    {
        // Both column lists are rebuilt after the member copy, so the copy gets its own lists and
        // entry objects; the entries still refer to the source's Column objects.
        CloneHelper<Index>.MemberwiseCopy(source, this, false, null, false);
        Columns = source.Columns.Select(c => new IndexedColumn(c)).ToList();
        IncludedColumns = source.IncludedColumns.Select(c => new IncludedColumn(c)).ToList();
    }

    public abstract class ColumnBase
    {
        public ColumnBase()
        {
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one rejects a null column.
        /// </summary>
        public ColumnBase(Column column) => Column = column ?? throw new ArgumentNullException(nameof(column));

        public ColumnBase(ColumnBase source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            Column = source.Column;
        }

        public Column Column { get; set; }

        public override bool Equals(object obj) => Equals(obj as ColumnBase);

        /// <summary>
        /// Compares the wrapped columns with Column's equality, which matches on id or, when either
        /// side has no id, on name.
        /// </summary>
        public virtual bool Equals(ColumnBase obj) => Equals(Column, obj?.Column);
    }

    public class IndexedColumn : ColumnBase
    {
        public IndexedColumn()
        {
            Direction = Direction.Ascending;
        }

        public IndexedColumn(Column column, Direction direction) : base(column) => Direction = direction;

        public IndexedColumn(IndexedColumn source) : base(source) => Direction = source.Direction;

        public Direction Direction { get; set; }

        public override bool Equals(ColumnBase obj) => Equals(obj as IndexedColumn);

        /// <summary>
        /// Equal only to another IndexedColumn with an equal column and the same direction; an
        /// IncludedColumn casts to null here, and the direction test against null then yields
        /// false.
        /// </summary>
        public virtual bool Equals(IndexedColumn obj) => base.Equals(obj) && Direction == obj?.Direction;

        public override string ToString()
        {
            // For example, a column named Id sorted descending renders as "Id, DESC"; any
            // direction other than Ascending prints DESC.
            return Column?.Name + ", " + (Direction == Direction.Ascending ? "ASC" : "DESC");
        }
    }

    public class IncludedColumn : ColumnBase
    {
        public IncludedColumn()
        {
        }

        public IncludedColumn(IncludedColumn source) : base(source)
        {
        }

        public override string ToString() => Column.Name;
    }

    public IList<IndexedColumn> Columns { get; private set; }

    public IList<IncludedColumn> IncludedColumns { get; private set; }

    public IndexType Type
    {
        get => _type;
        set
        {
            // Plain kinds are stored as their unique forms: assigning Clustered reads back as
            // ClusteredUnique, and NonClustered reads back as NonClusteredUnique.
            switch (value)
            {
                case IndexType.Clustered:
                    _type = IndexType.ClusteredUnique;
                    break;
                case IndexType.NonClustered:
                    _type = IndexType.NonClusteredUnique;
                    break;
                default:
                    _type = value;
                    break;
            }
        }
    }

    public IndexStyle Style { get; set; }

    public string Filter { get; set; }

    [Obsolete]
    public bool Unique
    {
        get => Type == IndexType.ClusteredUnique || Type == IndexType.NonClusteredUnique;
        set
        {
            // Flips uniqueness but keeps the clustered or nonclustered kind: with Type
            // ClusteredUnique, setting false gives ClusteredNonUnique; any other Type is left as
            // is.
            if (Type == IndexType.NonClusteredNonUnique || Type == IndexType.NonClusteredUnique)
                Type = value ? IndexType.NonClusteredUnique : IndexType.NonClusteredNonUnique;
            else if (Type == IndexType.ClusteredNonUnique || Type == IndexType.ClusteredUnique)
                Type = value ? IndexType.ClusteredUnique : IndexType.ClusteredNonUnique;
        }
    }

    [Obsolete]
    public bool PrimaryKey
    {
        get => Style == IndexStyle.PrimaryKey;
        set
        {
            // Clearing the flag resets Style only when it is PrimaryKey, so clearing it leaves a
            // Constraint style in place.
            if (value) Style = IndexStyle.PrimaryKey;
            else if (Style == IndexStyle.PrimaryKey) Style = default;
        }
    }

    [Obsolete]
    public bool UniqueConstraint
    {
        get => Style == IndexStyle.Constraint;
        set
        {
            // Likewise, clearing resets Style only when it is Constraint, leaving a PrimaryKey
            // style untouched.
            if (value) Style = IndexStyle.Constraint;
            else if (Style == IndexStyle.Constraint) Style = default;
        }
    }
}
