/*
 * Thin ProgObjectBase subclasses that let code tell views, triggers and synonyms apart by type,
 * each with a copy constructor and a Clone that returns a copy of its own class. The file also
 * holds a user type flagged when it is a table type, a CLR assembly, and a check constraint whose
 * copy also takes its Definition.
 */
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Objects;

public class View : ProgObjectBase
{
    public View()
    {
    }

    public View(View source) : base(source)
    {
    }

    public override object Clone() => new View(this);
}

public class Trigger : ProgObjectBase
{
    public Trigger()
    {
    }

    public Trigger(Trigger source) : base(source)
    {
    }

    public override object Clone() => new Trigger(this);
}

public class Synonym : ProgObjectBase
{
    public Synonym()
    {
    }

    public Synonym(Synonym source) : base(source)
    {
    }

    public override object Clone() => new Synonym(this);
}

/// <summary> A type defined in the database (alias or table type). </summary>
public class UserType : SystemType
{
    public bool TableType { get; set; }
}

/// <summary> A CLR assembly registered in the database. </summary>
public class Assembly : ObjectBase
{
}

public class CheckConstraint : ConstraintBase
{
    public CheckConstraint()
    {
    }

    public CheckConstraint(CheckConstraint source) : base(source) => Definition = source.Definition;

    public string Definition { get; set; }

    public override ConstraintBase Clone() => new CheckConstraint(this);
}
