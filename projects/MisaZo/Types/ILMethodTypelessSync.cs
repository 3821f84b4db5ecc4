/*
 * Emits the body of one method whose signature is given as runtime Type values, either as a
 * standalone DynamicMethod (first two constructors) or as a method on an ILType's TypeBuilder
 * (third constructor). Statements are written through the inherited emitters into the one
 * ILGenerator held in _il. Argument and this values are lazy ILValue wrappers whose action emits
 * the load only when the value is consumed. CreateDelegate calls Finish first, and Finish throws
 * unless a return was emitted; Finish also closes the try/catch return epilogue. Delegates are
 * cached per delegate type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Enums;

namespace MisaZo.Types
{
    public class ILMethodTypelessSync : ILMethodTypelessSyncSelfBase
    {
        /// <summary>
        /// Set only by the type-bound constructor and read by DefineOverride.
        /// </summary>
        private readonly ILType        _declaringILType;
        private readonly Type          _returnType;
        private readonly Type[]        _parameterTypes;
        private readonly DynamicMethod _dynamicMethod;
        private readonly MethodBuilder _methodBuilder;
        /// <summary>
        /// Backing store for Returned, which the return and throw emitters set and Finish requires.
        /// </summary>
        private bool _returned;

        public ILMethodTypelessSync(Type returnType, params Type[] parameterTypes) : this("", returnType, parameterTypes)
        {
        }

        /// <summary>
        /// Holds one delegate per delegate type, so repeated CreateDelegate calls for the same type
        /// return the same instance.
        /// </summary>
        private readonly Dictionary<Type, Delegate> _delegates = new Dictionary<Type, Delegate>();

        public ILMethodTypelessSync(string name, Type returnType, params Type[] parameterTypes)
        {
            // The rest of the code treats a null _returnType as void, while the DynamicMethod
            // below still receives the original returnType.
            _returnType     = returnType.NullIf(typeof(void));
            _parameterTypes = parameterTypes;

            // The final true lets the emitted code skip JIT visibility checks on the members it
            // touches; a dynamic method has no this, so ArgumentIndexOffset stays 0.
            _dynamicMethod = new DynamicMethod(name, returnType, parameterTypes, true);
            _il            = _dynamicMethod.GetILGenerator();
        }

        public ILMethodTypelessSync(ILType ilType, string name, MethodAttributes methodAttributes, Type returnType,
            params Type[] parameterTypes)
        {
            _declaringILType = ilType;
            _returnType      = returnType.NullIf(typeof(void));
            _parameterTypes  = parameterTypes;
            DeclaringType    = ilType;

            // The method is defined on the type being built and registered in its _methods list;
            // _dynamicMethod stays null in this case.
            _methodBuilder = ilType._typeBuilder.DefineMethod(name, methodAttributes, returnType, parameterTypes);
            _il            = _methodBuilder.GetILGenerator();
            ilType._methods.Add(this);
        }
        
        public ILType DeclaringType { get; }
        public override ILGenerator IL => _il;
        public MethodBuilder Builder => _methodBuilder;

        /// <summary>
        /// Finish runs only after a return was emitted, which avoids the exception Finish throws
        /// otherwise; an unfinished body is handed out as it is.
        /// </summary>
        public DynamicMethod DynamicMethod
        {
            get
            {
                if(Returned)
                    Finish();
                return _dynamicMethod;
            }
        }

        public void DefineOverride(MethodInfo methodInfo)
        {
            _declaringILType.Builder.DefineMethodOverride(_methodBuilder, methodInfo);
        }

        public IILValue GetThis()
        {
            if (ArgumentIndexOffset == 0)
                throw new Exception("Cannot get this on a static method.");

            return new ILValue
            (
                _il,
                _methodBuilder.DeclaringType,
                _ =>
                {
                    _il.WriteGetArgument(0);
                },
                "this"
            );
        }

        /// <summary>
        /// The index counts declared parameters only; for an instance method the emitted slot is
        /// shifted past this, so index 1 loads argument 2.
        /// </summary>
        public IILValue GetArgument(int index)
        {
            if (index >= _parameterTypes.Length)
                throw new ArgumentOutOfRangeException(nameof(index), index,
                    $"This method has {_parameterTypes.Length.ToString()} parameters.");

            return new ILValue
            (
                _il,
                _parameterTypes[index],
                getValueMode =>
                {
                    // Any mode other than ByValue loads a value-type argument by address, so calls
                    // and field writes act on the argument slot itself.
                    if (getValueMode != ILGetValueMode.ByValue && _parameterTypes[index].IsValueType)
                        _il.WriteGetArgumentAddress(ArgumentIndexOffset + index);
                    else
                        _il.WriteGetArgument(ArgumentIndexOffset + index);
                },
                "arg" + index.ToString()
            );
        }

        /// <summary>
        /// Readonly fields are rejected before the base emits the store.
        /// </summary>
        public override void SetField(FieldInfo fieldInfo, IILValue value)
        {
            if (fieldInfo.IsInitOnly)
                throw new ArgumentException("Field " + fieldInfo.DeclaringType!.GetNameWithGenerics() + "." +
                                            fieldInfo.Name + " is readonly and cannot be set.");

            base.SetField(fieldInfo, value);
        }
        
        public override void SetField(IILValue obj, FieldInfo fieldInfo, IILValue value)
        {
            if (fieldInfo.IsInitOnly)
                throw new ArgumentException("Field " + fieldInfo.DeclaringType!.GetNameWithGenerics() + "." +
                                            fieldInfo.Name + " is readonly and cannot be set.");

            base.SetField(obj, fieldInfo, value);
        }

        public override void SetField(IILValue obj, ILField field, IILValue value)
        {
            if (field.BuilderOrInfo.IsInitOnly)
                throw new ArgumentException("Field " + field.BuilderOrInfo.DeclaringType!.GetNameWithGenerics() + "." +
                                            field.BuilderOrInfo.Name + " is readonly and cannot be set.");

            base.SetField(obj, field, value);
        }

        public T CreateDelegate<T>() where T : Delegate
        {
            Finish();
            return (T) _delegates.GetByKeyOrAdd(typeof(T), () => _dynamicMethod.CreateDelegate(typeof(T)));
        }

        /// <summary>
        /// Picks the Action or Func definition from the assembly that declares Action by name and
        /// generic arity, then closes it over the signature; for example (int, string) returning
        /// bool needs three type arguments and becomes Func&lt;int, string, bool&gt;.
        /// </summary>
        public Delegate CreateDelegate()
        {
            Finish();
            
            Type delegateType;
            
            if (_returnType == null)
            {
                var action = typeof(Action).Assembly.GetTypes().FirstOrDefault(t =>
                    t.GetNamePlain() == nameof(Action) &&
                    (_parameterTypes.Length == 0 && !t.IsGenericTypeDefinition ||
                     _parameterTypes.Length > 0 && t.GetGenericArguments().Length == _parameterTypes.Length));
                delegateType = _parameterTypes.Length == 0 ? action : action.MakeGenericType(_parameterTypes);
            }
            else
            {
                var func = typeof(Action).Assembly.GetTypes()
                    .FirstOrDefault(t => t.GetNamePlain() == typeof(Func<>).GetNamePlain()
                                         && t.GetGenericArguments().Length == _parameterTypes.Length + 1);
                // The return type goes last, matching the order of Func's type arguments.
                delegateType = func.MakeGenericType(_parameterTypes.Concat(_returnType).ToArray());
            }

            return _delegates.GetByKeyOrAdd(delegateType, () => _dynamicMethod.CreateDelegate(delegateType));
        }

        protected override Type ReturnType => _returnType;

        protected override bool Returned
        {
            get => _returned;
            set => _returned = value;
        }

        /// <summary>
        /// 1 only for a non-static method on a built type, where argument 0 is this; a
        /// DynamicMethod always counts from 0.
        /// </summary>
        protected int ArgumentIndexOffset => _dynamicMethod == null && !_methodBuilder.Attributes.HasFlag(MethodAttributes.Static) ? 1 : 0;
    }
}
