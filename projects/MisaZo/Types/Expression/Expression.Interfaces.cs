/*
 * Declares expression interfaces that add no members of their own. They cover typed expressions
 * and properties, array creation and implicit casts. Others are named for Distinct,
 * FirstOrDefault, LastOrDefault and data entries.
 */
using System.Collections.Generic;
using MisaZo.Interfaces;

namespace MisaZo.Types.Expression
{
    public interface IExpression<out TResult> : IExpression, ICloneable<IExpression<TResult>>
    {
    }

    public interface IProperty<out TResult> : IProperty, IExpression<TResult>
    {
    }

    public interface INewArray : IMultiple
    {
    }

    public interface ICastImplicit : IUnary
    {
    }

    public interface IDistinct : ICollection
    {
    }

    public interface IFirstOrDefault : ICollection
    {
    }

    public interface ILastOrDefault : ICollection
    {
    }

    public interface IDataEntry : IExpression
    {
    }
}
