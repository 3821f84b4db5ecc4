/*
 * A programmable object that adds a FunctionType; Clone builds a copy through the copy
 * constructor, which also takes Text and a new Schema from the base constructors.
 */
using System;
using MisaZo.Enums;

namespace TELLAVEL.Databases.Objects;

public class Function : ProgObjectBase
{
    public Function()
    {
    }

    public Function(string name, Schema schema = null) : base(name, schema)
    {
    }

    public Function(Function source) : base(source)
    {
        Type = source.Type;
    }

    public FunctionType Type { get; set; }

    public override object Clone() => new Function(this);
}
