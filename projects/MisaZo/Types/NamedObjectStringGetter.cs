/*
 * Supplies display strings for INamedObject types: any type assignable to it is handled, and the
 * object expression is cast and read through Name.
 */
using System;
using MisaZo.Expressions;
using MisaZo.Types.Expression;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class NamedObjectStringGetter : IObjectStringGetter
    {
        public bool Handles(Type type) => typeof(INamedObject).IsAssignableFrom(type);
        public IExpression<string> GetExpression(IExpression<object> objExpression) =>
            objExpression.EnsureCast<INamedObject>().Property(_ => _.Name);
    }
}
