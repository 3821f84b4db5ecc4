/*
 * ILValue pairs an action that emits IL for a value with that value's Type and a display text.
 * ToTyped has the owning ILGenerator verify the type, then wraps the same action and text in
 * ILValue<T>. ToString falls back to "..." when no text was given.
 */
using System;
using System.Reflection.Emit;
using MisaZo.Enums;

namespace MisaZo
{
    internal class ILValue : IILValue
    {
        public Action<ILGetValueMode> Action { get; }
        public readonly ILGenerator Owner;
        private readonly string _str;

        internal ILValue(ILGenerator owner, Type type, Action<ILGetValueMode> action, string str)
        {
            Owner = owner;
            Type = type;
            Action = action;
            _str = str;
        }

        public IILValue<T> ToTyped<T>()
        {
            Owner.VerifyType(this, typeof(T), "Invalid type");
            return new ILValue<T>(Owner, Action, _str);
        }

        public Type Type { get; }

        public override string ToString() => _str ?? "...";
    }

    internal class ILValue<T> : ILValue, IILValue<T>
    {
        internal ILValue(ILGenerator owner, Action<ILGetValueMode> action, string str) : base(owner, typeof(T), action, str) { }

        public IILValue Typeless => this;
    }
}
