/*
 * Void method taking TArg0 and TArg1 arguments: Return ends the body through the try-aware return
 * path, and CreateDelegate yields an Action<TArg0, TArg1>.
 */
using System;
using System.Reflection;

namespace MisaZo.Types
{
    public class ILMethodVoid<TArg0, TArg1> : ILMethodTypedSyncBase<TArg0, TArg1>
    {
        public ILMethodVoid() { }
        public ILMethodVoid(string name) : base(name) { }
        public ILMethodVoid(ILType type, string name, MethodAttributes methodAttributes) : base(type, name, methodAttributes) { }

        public void Return()
        {
            CheckTryCatchReturn();
        }

        public Action<TArg0, TArg1> CreateDelegate() => CreateDelegate<Action<TArg0, TArg1>>();
    }
}
