using System.ComponentModel;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Objects;

public class TableCreateOptions : TableWriteOptions
{
}

/// <summary> How a table's save script is worked out from the original and the edited table. </summary>
public class TableCompareOptions : TableWriteOptions
{
    /// <summary>
    /// [DefaultValue] only describes the default and sets nothing; these flags start false anyway.
    /// </summary>
    [DefaultValue(false)]
    public bool IgnoreColumnOrder { get; set; }

    [DefaultValue(false)]
    public bool IgnoreIndexNames { get; set; }

    [DefaultValue(false)]
    public bool IgnoreConstraintNames { get; set; }

    [DefaultValue(false)]
    public bool IgnoreForeignKeyActions { get; set; }

    /// <summary> How a NOT NULL column without an inline default is added to a table that has rows. </summary>
    public NotNullColumnAddMode NotNullColumnAdd { get; set; }

    [DefaultValue(false)]
    public bool NotNullColumnForceInlineDefaultConstraint { get; set; }

    /// <summary> Whether a rebuild (copy, move data, drop, rename) runs in a transaction. </summary>
    [DefaultValue(true)]
    public bool RebuildTransaction { get; set; } = true;

    /// <summary> How the copy is created when the table is rebuilt. </summary>
    public TableCreateOptions RebuildOptions { get; set; } = new TableCreateOptions();
}

/// <summary> Default adds the column as declared; Empty and Nullable add it NULL, fill it, then make it NOT NULL. </summary>
public enum NotNullColumnAddMode
{
    Default,
    Empty,
    Nullable,
    Medium,
}

public class JobCompareOptions
{
    public JobReferenceMode JobReferenceMode { get; set; }
}

/// <summary> Whether scripts name a job by its id or by its name. </summary>
public enum JobReferenceMode
{
    /// <summary>
    /// Id comes first, so a new JobCompareOptions names jobs by id.
    /// </summary>
    Id,
    Name,
}
