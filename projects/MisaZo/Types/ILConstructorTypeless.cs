/*
 * Emits a constructor on a dynamic type. The constructor is defined on the owning type's builder
 * when this object is built and is registered in that type's constructor list; its IL generator
 * backs the base class's emitting members. The value getters return ILValue objects whose
 * callbacks write the argument-loading instructions when invoked.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Enums;

namespace MisaZo.Types
{
    public class ILConstructorTypeless : ILMethodTypelessSyncSelfBase
    {
        private readonly ILType _declaringILType;
        internal readonly Type[] _parameterTypes;
        private readonly ConstructorBuilder _constructorBuilder;
        internal bool _returned;

        private readonly Dictionary<Type, Delegate> _delegates = new Dictionary<Type, Delegate>();

        public ILConstructorTypeless(ILType ilType, MethodAttributes methodAttributes, params Type[] parameterTypes)
        {
            _declaringILType = ilType;
            _parameterTypes = parameterTypes;
            DeclaringType = ilType;

            _constructorBuilder = ilType._typeBuilder.DefineConstructor(methodAttributes, CallingConventions.HasThis, parameterTypes);
            _il = _constructorBuilder.GetILGenerator();

            ilType._constructors.Add(this);
        }

        public ILType DeclaringType { get; }
        public override ILGenerator IL => _il;
        public ConstructorBuilder Builder => _constructorBuilder;
        
        #region Value Getters

        /// <summary>
        /// Argument slot 0 of an instance constructor holds the object being built.
        /// </summary>
        public IILValue GetThis()
        {
            if (ArgumentIndexOffset == 0) throw new Exception("Cannot get this on a static method.");
            
            return new ILValue(_il, _constructorBuilder.DeclaringType, getValueMode =>
            {
                _il.WriteGetArgument(0);
            }, "this");
        }
        /// <summary>
        /// Because slot 0 holds this, user arguments start at slot 1, so GetArgument(0) loads slot
        /// 1. For a value-type argument in any mode other than ByValue, its address is loaded
        /// instead of a copy.
        /// </summary>
        public IILValue GetArgument(int index)
        {
            if (index >= _parameterTypes.Length) throw new ArgumentOutOfRangeException(nameof(index), index, "This method has " + _parameterTypes.Length + " parameters.");

            return new ILValue(_il, _parameterTypes[index], getValueMode =>
            {
                if (getValueMode != ILGetValueMode.ByValue && _parameterTypes[index].IsValueType)
                    _il.WriteGetArgumentAddress(ArgumentIndexOffset + index);
                else
                    _il.WriteGetArgument(ArgumentIndexOffset + index);
            }, "arg" + index);
        }

        #endregion

        #region ILMethodSelfBase

        /// <summary>
        /// Constructors return nothing, and Returned keeps its flag in _returned for the base
        /// class.
        /// </summary>
        protected override Type ReturnType => null;
        protected override bool Returned { get => _returned; set => _returned = value; }
        protected int ArgumentIndexOffset { get => 1; }

        #endregion
    }
}
