/*
 * Represents a field defined on a dynamic type. The field builder is created when the object is
 * built, and once the owning type has been created the matching runtime FieldInfo is looked up and
 * cached. ILField takes the field type as an argument, while ILField<T> takes it from T.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Types
{
    public abstract class ILFieldBase
    {
        protected readonly ILType _declaringILType;
        internal readonly FieldBuilder _fieldBuilder;
        private FieldInfo _fieldInfo;

        protected ILFieldBase(ILType ilType, string name, Type type, FieldAttributes fieldAttributes)
        {
            if (type.IsGenericTypeDefinition) throw new Exception("Cannot define a field of a type which is a generic definition.");
            
            _declaringILType = ilType;
            _fieldBuilder = ilType._typeBuilder.DefineField(name, type, fieldAttributes);
        }
        
        public FieldBuilder Builder => _fieldBuilder;
        
        public FieldInfo Info
        {
            get
            {
                if (_fieldInfo == null)
                {
                    // Binding flags come from the field's attributes; for example, a private
                    // static field is searched with Static | NonPublic. A null result is retried
                    // on the next read.
                    _fieldInfo = _declaringILType.Type.GetField(_fieldBuilder.Name, (_fieldBuilder.Attributes.HasFlag(FieldAttributes.Static) ? BindingFlags.Static : BindingFlags.Instance) | (_fieldBuilder.Attributes.HasFlag(FieldAttributes.Public) ? BindingFlags.Public : BindingFlags.NonPublic));
                }
                return _fieldInfo;
            }
        }
        
        /// <summary>
        /// Before creation only the builder exists to refer to.
        /// </summary>
        public FieldInfo BuilderOrInfo => Created ? Info : Builder;

        public bool Created => _declaringILType.Created;
    }
    
    public class ILField : ILFieldBase
    {
        public ILField(ILType ilType, string name, Type type, FieldAttributes fieldAttributes) : base(ilType, name, type, fieldAttributes)
        {
        }
    }
    
    public class ILField<T> : ILFieldBase
    {
        public ILField(ILType ilType, string name, FieldAttributes fieldAttributes) : base(ilType, name, typeof(T), fieldAttributes)
        {
        }
    }
}
