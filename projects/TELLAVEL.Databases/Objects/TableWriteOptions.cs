/*
 * Switches that control how a table is written out: whether indexes are included, whether primary
 * and unique keys are inlined, and how defaults, foreign keys and checks are placed. The
 * constructor turns the boolean switches on, except PrefixDatabase, and sets the three modes to
 * Inline; the copy constructor copies the settings of an existing instance.
 */
using System.ComponentModel;
using MisaZo.Helpers;
using MisaZo.Types;

namespace TELLAVEL.Databases.Objects;

public class TableWriteOptions
{
    public TableWriteOptions()
    {
        Indexes = true;
        InlinePrimaryKey = true;
        InlineUniqueKeys = true;
        Defaults = TableObjectMode.Inline;
        ForeignKeys = TableObjectMode.Inline;
        Checks = TableObjectMode.Inline;
    }

    public TableWriteOptions(TableWriteOptions source)
    {
        CloneHelper<TableWriteOptions>.MemberwiseCopy(source, this, false, null, false);
    }

    [DefaultValue(true)]
    public bool Indexes { get; set; }

    [DefaultValue(true)]
    public bool InlinePrimaryKey { get; set; }

    [DefaultValue(true)]
    public bool InlineUniqueKeys { get; set; }

    [DefaultValue(true)]
    public TableObjectMode Defaults { get; set; }

    [DefaultValue(true)]
    public TableObjectMode ForeignKeys { get; set; }

    [DefaultValue(true)]
    public TableObjectMode Checks { get; set; }

    /// <summary>
    /// Left false by the constructor, so the database prefix is off unless set.
    /// </summary>
    [DefaultValue(false)]
    public bool PrefixDatabase { get; set; }
}
