/*
 * Wraps one runnable, saveable dynamic assembly and its module, which other IL types use to define
 * members. A shared instance is available through GetGlobal, and the field helpers place a value
 * in a new type.
 */
using System;
using System.Reflection.Emit;
using System.Threading;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public class ILAssembly
    {
        private readonly AssemblyBuilder _assBuilder;
        internal readonly ModuleBuilder _modBuilder;
        
        private static ILAssembly _global;
        private static readonly object _globalLocker = new object();
        /// <summary>
        /// The null check, the lock object and the creation step are handed together to
        /// FlowHelper.LockableIf, which decides whether to build the shared assembly.
        /// </summary>
        public static ILAssembly GetGlobal()
        {
            FlowHelper.LockableIf(() => _global == null, _globalLocker, () =>
            {
                _global = new ILAssembly("GlobalILAssembly");
            });
            return _global;
        }

        public ILAssembly(string name)
        {
            AppDomain currentDomain = Thread.GetDomain();
            var assemblyName = new System.Reflection.AssemblyName(name);
            _assBuilder = currentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);

            _modBuilder = _assBuilder.DefineDynamicModule(name, false);
        }

        public ILField<T> StaticReadonlyField<T>(T value, string name = null)
        {
            // Each call defines a new public type named by a 32-digit hex GUID, so names do not
            // clash, then adds the field and creates the type before returning.
            var t = new ILType(this, Guid.NewGuid().ToString("N"), System.Reflection.TypeAttributes.Public, typeof(object));
            var f = t.StaticReadonlyField<T>(value, name);
            t.Create();
            return f;
        }

        public ILField StaticReadonlyField(object value, string name = null)
        {
            var t = new ILType(this, Guid.NewGuid().ToString("N"), System.Reflection.TypeAttributes.Public, typeof(object));
            var f = t.StaticReadonlyField(value, name);
            t.Create();
            return f;
        }
    }
}
