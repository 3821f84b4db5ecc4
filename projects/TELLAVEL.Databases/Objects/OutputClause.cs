/*
 * Holds the parts of an OUTPUT clause: the aliased items to return, an optional INTO target
 * expression and its column names; both lists start empty.
 */
using System.Collections.Generic;
using MisaZo.Types.Expression;

namespace TELLAVEL.Databases.Objects;

public class OutputClause
{
    public OutputClause()
    {
        SelectList = new List<Expression.AliasedItem>();
        ColumnNames = new List<string>();
    }

    public IList<Expression.AliasedItem> SelectList { get; set; }

    public IExpression<object> Into { get; set; }

    public IList<string> ColumnNames { get; set; }
}
