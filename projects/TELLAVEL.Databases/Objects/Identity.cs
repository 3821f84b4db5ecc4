/*
 * Identity settings for a table column, starting at 1 and stepping by 1 unless set; a copy shares
 * the Column object.
 */
namespace TELLAVEL.Databases.Objects;

public class Identity
{
    public Identity()
    {
        Start = 1;
        Step = 1;
    }

    public Identity(Identity source)
    {
        Column = source.Column;
        Start = source.Start;
        Step = source.Step;
    }

    public Column Column { get; set; }

    public int Start { get; set; }

    public int Step { get; set; }
}
