/*
 * Models a foreign key as a list of local-to-referenced column pairs plus actions on delete and
 * update; Columns and ReferencedColumns are rebuilt from the pairs on every read.
 */
using System.Collections.Generic;
using System.Linq;
using MisaZo.Helpers;

namespace TELLAVEL.Databases.Objects;

public class ForeignKeyConstraint : ConstraintBase
{
    public enum ActionType
    {
        /// <summary>
        /// NoAction is the zero value, so a new constraint's DeleteAction and UpdateAction start as
        /// NoAction.
        /// </summary>
        NoAction = 0,
        Cascade = 1,
        SetNull = 2,
        SetDefault = 3,
    }

    public ForeignKeyConstraint()
    {
        ColumnPairs = new List<ColumnPair>();
    }

    public ForeignKeyConstraint(ForeignKeyConstraint source) : base(source)
    {
        CloneHelper<ForeignKeyConstraint>.MemberwiseCopy(source, this, false, null, false);
    }

    public Table ReferencedTable { get; set; }

    public IList<ColumnPair> ColumnPairs { get; set; }

    /// <summary>
    /// Each read returns a new list in ColumnPairs order, so changes to it never reach ColumnPairs.
    /// </summary>
    public IEnumerable<Column> Columns => ColumnPairs.Select(cp => cp.Local).ToList();

    public IEnumerable<Column> ReferencedColumns => ColumnPairs.Select(cp => cp.Referenced).ToList();

    public ActionType DeleteAction { get; set; }

    public ActionType UpdateAction { get; set; }

    public class ColumnPair
    {
        public ColumnPair()
        {
        }

        public ColumnPair(Column local, Column referenced)
        {
            Local = local;
            Referenced = referenced;
        }

        public Column Local { get; set; }

        public Column Referenced { get; set; }
    }

    public override ConstraintBase Clone() =>
        new ForeignKeyConstraint(this);
}
