/*
 * Base for table constraints: a new constraint starts active and checked when created, and each
 * subclass supplies a typed Clone that the non-generic ICloneable.Clone forwards to.
 */
using System;
using MisaZo.Helpers;
using MisaZo.Interfaces;

namespace TELLAVEL.Databases.Objects;

public abstract class ConstraintBase : TableObjectBase, ICloneable, IActiveStatus, ICloneable<ConstraintBase>
{
    public ConstraintBase()
    {
        Active = true;
        CheckedWhenCreated = true;
    }

    public ConstraintBase(ConstraintBase source) : base(source)
    {
        CloneHelper<ConstraintBase>.MemberwiseCopy(source, this, false, null, false);
    }

    public bool CheckedWhenCreated { get; set; }

    public bool Active { get; set; }

    public abstract ConstraintBase Clone();

    object ICloneable.Clone() => Clone();
}
