/*
 * Wraps a getter and setter pair so that a member or list slot can be read and written later
 * through Value, like a reference. The pair is given directly, built from a member-access lambda
 * that is compiled into a getter and an assignment, or captured from a list and an index. The
 * static Ref class infers T for each constructor, and the implicit conversion to T reads Value
 * once.
 */
namespace MisaZo.Types;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;

public class Ref<T>
{
    private readonly Func<T> _getValue;
    private readonly Action<T> _setValue;

    /// <summary>
    /// Calls the getter each time the conversion happens, so the result reflects the current state
    /// of the target.
    /// </summary>
    public static implicit operator T(Ref<T> reference) => reference.Value;

    public Ref(Func<T> getValue, Action<T> setValue)
    {
        _getValue = getValue;
        _setValue = setValue;
    }

    /// <summary>
    /// Accepts only a lambda whose body is a member access such as () =&gt; obj.Name, otherwise
    /// throwing ArgumentException; the getter compiles the lambda unchanged and the setter assigns
    /// to that same member.
    /// </summary>
    public Ref(Expression<Func<T>> property)
    {
        System.Linq.Expressions.Expression body = property.Body;
        // Strips a unary wrapper such as a type conversion so that the member access beneath it
        // can be found.
        if (body is UnaryExpression unaryExpression)
        {
            body = unaryExpression.Operand;
        }

        var memberExpression = body as MemberExpression;
        if (memberExpression == null)
            throw new ArgumentException("Cannot interpret property expression");
        
        _getValue = property.Compile();

        var value = System.Linq.Expressions.Expression.Parameter(typeof(T), "value");
        var assignment = System.Linq.Expressions.Expression.Lambda<Action<T>>(
       System.Linq.Expressions.Expression.Assign(memberExpression, value), value);

        _setValue = assignment.Compile();
    }

    /// <summary>
    /// Captures the list and index rather than the element, so each read sees the list's current
    /// contents, and a bad index fails only when Value is used.
    /// </summary>
    public Ref(IList<T> list, int index)
    {
        _getValue = () => list[index];
        _setValue = (v) => list[index] = v;
    }

    public T Value
    {
        get
        {
            return _getValue();
        }
        set
        {
            _setValue(value);
        }
    }
}

public static class Ref
{
    public static Ref<T> Create<T>(Func<T> getValue, Action<T> setValue) => new Ref<T>(getValue, setValue);
    public static Ref<T> Create<T>(Expression<Func<T>> property) => new Ref<T>(property);
    public static Ref<T> Create<T>(IList<T> list, int index) => new Ref<T>(list, index);
}
