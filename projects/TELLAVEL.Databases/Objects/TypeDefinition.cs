/*
 * Describes a data type with an optional length and precision; columns and variables use it, and
 * it compares and prints as a single unit.
 */
using System;
using MisaZo.Attributes;

namespace TELLAVEL.Databases.Objects;

public class TypeDefinition
{
    public TypeDefinition()
    {
    }

    public TypeDefinition(SystemType type) => Type = type;

    /// <summary>
    /// The optional third argument is stored in Precision.
    /// </summary>
    public TypeDefinition(SystemType type, int maxLength, int? scale = null)
    {
        Type = type;
        MaxLength = maxLength;
        Precision = scale;
    }

    public TypeDefinition(TypeDefinition source)
    {
        Type = source.Type;
        MaxLength = source.MaxLength;
        Precision = source.Precision;
    }

    [SubObject]
    public SystemType Type { get; set; }

    public int? MaxLength { get; set; }

    public int? Precision { get; set; }

    public override bool Equals(object obj) => Equals(obj as TypeDefinition);

    /// <summary>
    /// Compares the type names, not the SystemType objects, and treats a null length as 0: varchar
    /// with a null MaxLength equals varchar with 0, while Precision must match exactly, null
    /// included.
    /// </summary>
    public virtual bool Equals(TypeDefinition obj) =>
        obj != null && Equals(Type.Name, obj.Type.Name) && Equals(MaxLength ?? 0, obj.MaxLength ?? 0) &&
        Equals(Precision, obj.Precision);


    /// <summary>
    /// Null parts print as empty text; for example, MaxLength 50 with no Precision gives "(50, )"
    /// after the type.
    /// </summary>
    public override string ToString() =>
        $"{Type}({MaxLength}, {Precision})";
}
