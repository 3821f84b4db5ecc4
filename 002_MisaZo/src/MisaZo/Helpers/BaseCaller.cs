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
        static readonly TBaseClass _dummy = new TBaseClass();
        static MethodInfo _methodInfo;
        /// <summary>
        /// Initialize the delegate with the given object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static TDelegate Init(object obj)
        {
            TDelegate del = (TDelegate)(object)Delegate.CreateDelegate(typeof(TDelegate), _dummy, _methodInfo);

            var delegateType = del.GetType().BaseType.BaseType;
            (delegateType.GetField("_target", BindingFlags.Instance | BindingFlags.NonPublic) ?? delegateType.GetField("m_target", BindingFlags.Instance | BindingFlags.NonPublic)).SetValue(del, obj); // .NET Framework, Mono
            return del;
        }

        static BaseBaseCaller()
        {
            string name = typeof(TDelegate).Name.Replace("Delegate", "");
            _methodInfo = typeof(TBaseClass).GetMethod(name, BindingFlags.Instance | BindingFlags.Public) ?? typeof(TBaseClass).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }
    }
}
