/*
 * Declares an empty abstract generic base class whose only member is a protected constructor.
 */
using System.Linq.Expressions;
using MisaZo.Types;

namespace MisaZo
{
    public abstract class StateMachineBase<T>
    {
        protected StateMachineBase()
        {
        }
    }
}
