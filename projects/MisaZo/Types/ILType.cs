/*
 * Wraps a TypeBuilder defined in an ILAssembly's module and keeps lists of the methods and
 * constructors emitted into it. Static read-only fields are declared when requested, but their
 * values wait in a list until Create has built the type, and only then are they assigned. Type
 * throws until Create has run, and Created tells whether it has.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Types
{
    /// <summary> A type being emitted into an <see cref="ILAssembly"/>, with its methods, constructors and static read-only values. </summary>
    public class ILType
    {
        internal readonly TypeBuilder _typeBuilder;
        internal readonly List<ILMethodTypelessSync> _methods = new List<ILMethodTypelessSync>();
        internal readonly List<ILConstructorTypeless> _constructors = new List<ILConstructorTypeless>();
        private readonly List<KeyValuePair<ILFieldBase, object>> _staticValues = new List<KeyValuePair<ILFieldBase, object>>();
        /// <summary>
        /// Null until Create runs; both Created and Type depend on it.
        /// </summary>
        private Type _type;

        public ILType(ILAssembly assembly, string name, TypeAttributes typeAttributes, Type parent)
        {
            _typeBuilder = assembly._modBuilder.DefineType(name, typeAttributes, parent);
        }

        public TypeBuilder Builder => _typeBuilder;

        public bool Created => _type != null;

        public Type Type => _type ?? throw new InvalidOperationException($"Type {_typeBuilder.Name} is not created yet.");

        /// <summary> Creates the type and sets the values of its static read-only fields. </summary>
        public void Create()
        {
            // The values are set only after CreateType, so each field is assigned on the finished
            // type rather than on the builder.
            _type = _typeBuilder.CreateType();
            foreach (var staticValue in _staticValues)
                staticValue.Key.Info.SetValue(null, staticValue.Value);
        }

        public ILField<T> StaticReadonlyField<T>(T value, string name = null)
        {
            var field = new ILField<T>(this, name ?? NewFieldName(), StaticReadonly);
            _staticValues.Add(new KeyValuePair<ILFieldBase, object>(field, value));
            return field;
        }

        public ILField StaticReadonlyField(object value, string name = null)
        {
            // The field's type is the value's runtime type, so a null value throws here. Passing a
            // List<int> as object declares a List<int> field; use the generic overload to declare
            // another type.
            var field = new ILField(this, name ?? NewFieldName(), value.GetType(), StaticReadonly);
            _staticValues.Add(new KeyValuePair<ILFieldBase, object>(field, value));
            return field;
        }

        private const FieldAttributes StaticReadonly = FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.InitOnly;

        /// <summary>
        /// A fresh GUID in N format, 32 hex digits, gives each unnamed field a unique name.
        /// </summary>
        private static string NewFieldName() => "_" + Guid.NewGuid().ToString("N");
    }
}
