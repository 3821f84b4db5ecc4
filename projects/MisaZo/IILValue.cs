using System;
using MisaZo.Enums;

namespace MisaZo
{
    /// <summary>
    /// A value that IL code can load: <see cref="Action"/> emits the instructions that push it (or its address) on the stack.
    /// </summary>
    public interface IILValue
    {
        Type Type { get; }
        Action<ILGetValueMode> Action { get; }
        IILValue<T> ToTyped<T>();
    }

    /// <summary>
    /// The same value with T fixed at compile time; Typeless gives back the untyped view.
    /// </summary>
    public interface IILValue<T> : IILValue
    {
        IILValue Typeless { get; }
    }
}
