using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Helpers
{
    /// <summary>
    /// Class that allows calling a base's base method from derived class's delegate
    /// </summary>
    /// <typeparam name="TDelegate"></typeparam>
    /// <typeparam name="TBaseClass"></typeparam>
    public class BaseBaseCaller<TDelegate, TBaseClass> where TBaseClass : new()
    {
        static MethodInfo _methodInfo;
        static DynamicMethod _caller;
        /// <summary>
        /// Initialize the delegate with the given object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TDelegate Init(object obj)
        {
            // Binds obj as the instance argument, so the delegate takes just the method's
            // parameters.
            return (TDelegate)(object)_caller.CreateDelegate(typeof(TDelegate), obj);
        }

        static BaseBaseCaller()
        {
            // The target is named after the delegate type, e.g. FooDelegate calls Foo; a public
            // method is looked for before a non-public one.
            string name = typeof(TDelegate).Name.Replace("Delegate", "");
            _methodInfo = typeof(TBaseClass).GetMethod(name, BindingFlags.Instance | BindingFlags.Public) ?? typeof(TBaseClass).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            // calls TBaseClass's own method on the object (OpCodes.Call, not the override that OpCodes.Callvirt would reach)
            var parameterTypes = _methodInfo.GetParameters().Select(p => p.ParameterType).ToArray();
            // Owned by TBaseClass with visibility checks skipped, so non-public members can be
            // called; the first parameter is the instance.
            _caller = new DynamicMethod(name, _methodInfo.ReturnType, new[] { typeof(TBaseClass) }.Concat(parameterTypes).ToArray(), typeof(TBaseClass), true);
            var il = _caller.GetILGenerator();
            // Loads the instance at argument 0 and each parameter after it, hence the <=.
            for (int i = 0; i <= parameterTypes.Length; i++) il.Emit(OpCodes.Ldarg, (short)i);
            il.Emit(OpCodes.Call, _methodInfo);
            il.Emit(OpCodes.Ret);
        }
    }
}
