/*
 * Void method with no parameters: Return ends the body through the try-aware return path, and
 * CreateDelegate yields an Action.
 */
using System;
using System.Reflection;

namespace MisaZo.Types
{
    public class ILMethodVoid : ILMethodTypedBase
    {
        public ILMethodVoid() { }
        public ILMethodVoid(string name) : base(name) { }
        public ILMethodVoid(ILType type, string name, MethodAttributes methodAttributes) : base(type, name, methodAttributes) { }

        public void Return()
        {
            CheckTryCatchReturn();
        }

        public Action CreateDelegate()
        {
            return CreateDelegate<Action>();
        }
    }
}
