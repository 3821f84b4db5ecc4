/*
 * Base for schema objects defined by source text; it adds Text, which the copy constructor copies,
 * and leaves Clone abstract so each subclass returns a copy of its own type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MisaZo.Helpers;

namespace TELLAVEL.Databases.Objects;

[SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
public abstract class ProgObjectBase : SecureObjectBase, ICloneable
{
    public ProgObjectBase()
    {
    }

    public ProgObjectBase(string name, Schema schema = null) : base(name, schema)
    {
    }

    public ProgObjectBase(ProgObjectBase source) : base(source) => Text = source.Text;

    public string Text { get; set; }

    public abstract object Clone();
}
