namespace TELLAVEL.Databases.Objects;

/// <summary> What an index is: a plain index, the primary key, or a unique constraint. </summary>
public enum IndexStyle
{
    /// <summary>
    /// Index's obsolete PrimaryKey and UniqueConstraint setters reset Style to default, so Generic
    /// must stay the first (zero) member.
    /// </summary>
    Generic,
    PrimaryKey,
    Constraint,
}

/// <summary> Clustered or not, unique or not (Clustered and NonClustered alone stand for the unique kinds). </summary>
public enum IndexType
{
    /// <summary>
    /// Index.Type stores Clustered as ClusteredUnique and NonClustered as NonClusteredUnique, so an
    /// Index never holds these two.
    /// </summary>
    Clustered,
    NonClustered,
    ClusteredUnique,
    ClusteredNonUnique,
    NonClusteredUnique,
    NonClusteredNonUnique,
}

public enum JoinType
{
    Inner,
    LeftOuter,
    RightOuter,
    FullOuter,
    CrossJoin,
    CrossApply,
    OuterApply,
}

/// <summary> How a table script writes a kind of constraint: not at all, inside CREATE TABLE, or as separate statements. </summary>
public enum TableObjectMode
{
    None,
    Inline,
    Separate,
}

public enum FunctionType
{
    /// <summary>
    /// Scalar is the first member, so it is the Type of a new Function.
    /// </summary>
    Scalar,
    Table,
    Aggregate,
}

/// <summary> Where a stored procedure writer stands: nothing written, parameters next, within them, in the body. </summary>
public enum StoredProcState
{
    None,
    ParametersStart,
    Parameters,
    Body,
}
