/*
 * Represents one joined source in a FROM clause: the join kind, an aliased source item and an
 * optional join condition. ToString renders it as SQL text, and the copy constructor clones both
 * the source and the condition, so a copy shares neither with its original.
 */
using System;
using System.Linq;
using System.Text;
using MisaZo.Interfaces;
using MisaZo.Types.Expression;

namespace TELLAVEL.Databases.Objects;

public class JoinedTable : ICloneable<JoinedTable>, IEquatable<JoinedTable>
{
    public Expression.AliasedItem Source { get; set; } = null;

    public JoinedTable()
    {
    }

    public JoinedTable(JoinType type, Expression.AliasedItem source, IExpression<bool> condition)
    {
        Type = type;
        Source = source;
        Condition = condition;
    }

    public JoinedTable(JoinedTable source)
    {
        Type = source.Type;
        // Cloning instead of sharing keeps later edits to a copy's source or condition from
        // reaching the original; null members stay null.
        Source = (Expression.AliasedItem)source.Source?.Clone();
        Condition = source.Condition?.Clone();
    }

    public JoinType Type { get; set; }

    public IExpression<bool> Condition { get; set; }

    public override string ToString()
    {
        var q = new StringBuilder();
        // A JoinType with no case here adds no keyword text.
        switch (Type)
        {
            case JoinType.CrossJoin:
                q.Append("CROSS JOIN ");
                break;
            case JoinType.Inner:
                q.Append("INNER JOIN ");
                break;
            case JoinType.LeftOuter:
                q.Append("LEFT JOIN ");
                break;
            case JoinType.RightOuter:
                q.Append("RIGHT JOIN ");
                break;
            case JoinType.FullOuter:
                q.Append("FULL JOIN ");
                break;
            case JoinType.CrossApply:
                q.Append("CROSS APPLY ");
                break;
            case JoinType.OuterApply:
                q.Append("OUTER APPLY ");
                break;
        }
        // Subqueries are wrapped in parentheses; for example, LeftOuter with an item rendering as
        // dbo.T, alias t and a condition rendering as t.Id = x.Id gives "LEFT JOIN dbo.T AS t ON
        // t.Id = x.Id".
        if (Source.Item is Expression.Query) q.Append("(");
        q.Append(Source.Item);
        if (Source.Item is Expression.Query) q.Append(")");
        // The AS clause is written only for a non-empty alias.
        if (!string.IsNullOrEmpty(Source.Alias))
        {
            q.Append(" AS ");
            q.Append(Source.Alias);
        }
        // With no condition the ON clause is left out, which is the form that cross joins and
        // applies take.
        if (Condition != null)
        {
            q.Append(" ON ");
            q.Append(Condition);
        }
        return q.ToString();
    }

    public JoinedTable Clone()
    {
        return new JoinedTable(this);
    }

    public override bool Equals(object obj) => Equals(obj as JoinedTable);

    /// <summary>
    /// Source and Condition are compared through their own Equals, so two copies are equal only
    /// when those types compare by value.
    /// </summary>
    public bool Equals(JoinedTable other) =>
        other != null && Type == other.Type && Equals(Source, other.Source) && Equals(Condition, other.Condition);
}
