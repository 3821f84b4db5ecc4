/*
 * Describes a table column, with its type and length held in a TypeDefinition; the copy
 * constructor gives the copy its own TypeDefinition, and the obsolete Type and MaxLength
 * properties read and write through it.
 */
using System;
using MisaZo.Enums;

namespace TELLAVEL.Databases.Objects;

public class Column : TableObjectBase
{
    public Column()
    {
        TypeWithLength = new TypeDefinition();
    }

    public Column(Column source) : base(source)
    {
        TypeWithLength = new TypeDefinition(source.TypeWithLength);
        Nullable = source.Nullable;
        Formula = source.Formula;
    }

    public TypeDefinition TypeWithLength { get; set; }

    public bool Nullable { get; set; }

    public string Formula { get; set; }

    #region Deprecated

    [Obsolete]
    public SystemType Type
    {
        get => TypeWithLength.Type;
        set => TypeWithLength.Type = value;
    }

    [Obsolete]
    public int MaxLength
    {
        get => TypeWithLength.MaxLength ?? 0;
        // Zero stands for no length: setting 0 stores null, and a null length reads back as 0.
        set => TypeWithLength.MaxLength = value != 0 ? value : null;
    }

    #endregion
}
