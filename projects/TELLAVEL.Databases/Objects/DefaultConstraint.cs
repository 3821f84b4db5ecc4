/*
 * A default-value constraint tied to one column; a copy shares the Column object with its source
 * and keeps the definition text, and Clone returns such a copy.
 */
namespace TELLAVEL.Databases.Objects;

public class DefaultConstraint : ConstraintBase
{
    public DefaultConstraint()
    {
    }

    public DefaultConstraint(DefaultConstraint source) : base(source)
    {
        Column = source.Column;
        Definition = source.Definition;
    }

    public Column Column { get; set; }

    public string Definition { get; set; }

    public override ConstraintBase Clone() =>
        new DefaultConstraint(this);
}
