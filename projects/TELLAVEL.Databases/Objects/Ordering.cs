/*
 * One ORDER BY item, made of an expression and a direction; for example, an expression rendering
 * as Name with Descending prints as "Name DESC".
 */
using System;
using MisaZo.Enums;
using MisaZo.Interfaces;
using MisaZo.Types.Expression;

namespace TELLAVEL.Databases.Objects;

public class Ordering : ICloneable, IEquatable<Ordering>
{
    public Ordering()
    {
    }

    public Ordering(IExpression<object> by, Direction direction = Direction.Ascending)
    {
        By = by;
        Direction = direction;
    }

    public Ordering(Ordering source)
    {
        // Unlike Grouping, the copy clones the By expression, so the copy gets its own expression
        // object.
        By = source.By.Clone();
        Direction = source.Direction;
    }

    public IExpression<object> By { get; set; }

    public Direction Direction { get; set; }

    public object Clone() => new Ordering(this);

    public override string ToString() => By + " " + (Direction == Direction.Ascending ? "ASC" : "DESC");

    public override bool Equals(object obj) => Equals(obj as Ordering);

    /// <summary>
    /// Equal when the expressions are equal by their own Equals and the directions match.
    /// </summary>
    public bool Equals(Ordering other) => other != null && Equals(By, other.By) && Direction == other.Direction;
}
