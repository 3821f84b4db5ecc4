/*
 * Holds the expression a query groups by; unlike Ordering, the copy shares the same By expression
 * object instead of cloning it.
 */
using System;
using MisaZo.Types.Expression;

namespace TELLAVEL.Databases.Objects;

public class Grouping : ICloneable
{
    public Grouping()
    {
    }

    public Grouping(IExpression<object> by) => By = by;

    public Grouping(Grouping source)
    {
        By = source.By;
    }

    public IExpression<object> By { get; set; }

    public object Clone() => new Grouping(this);
}
