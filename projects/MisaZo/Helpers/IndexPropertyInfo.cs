/*
 * Represents one collection index as a PropertyInfo, so a property path from Info can hold indexer
 * steps alongside real properties. It carries only the declaring collection type and the integer
 * index. Only DeclaringType, Name and PropertyType return values; the other overridden members
 * throw NotImplementedException, so code reading a path must not query accessors, attributes or
 * values on these entries.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace MisaZo.Helpers
{
    public class IndexPropertyInfo : PropertyInfo
    {
        private readonly int _index;
        private readonly Type _declaringType;

        public IndexPropertyInfo(Type declaringType, int index)
        {
            _index = index;
            _declaringType = declaringType;
        }

        public override PropertyAttributes Attributes => throw new NotImplementedException();

        public override bool CanRead => throw new NotImplementedException();

        public override bool CanWrite => throw new NotImplementedException();

        public override Type DeclaringType => _declaringType;

        /// <summary>
        /// For example, index 3 gives the name "3".
        /// </summary>
        public override string Name => _index.ToString();

        /// <summary>
        /// For List&lt;string&gt; this is string; a non-generic declaring type has no generic
        /// arguments, so indexing [0] throws.
        /// </summary>
        public override Type PropertyType => _declaringType.GetGenericArguments()[0];

        public override Type ReflectedType => throw new NotImplementedException();

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            throw new NotImplementedException();
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new NotImplementedException();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            throw new NotImplementedException();
        }

        public override MethodInfo GetGetMethod(bool nonPublic)
        {
            throw new NotImplementedException();
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            throw new NotImplementedException();
        }

        public override MethodInfo GetSetMethod(bool nonPublic)
        {
            throw new NotImplementedException();
        }

        public override object GetValue(object? obj, BindingFlags invokeAttr, Binder? binder, object?[]? index, CultureInfo? culture)
        {
            throw new NotImplementedException();
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            throw new NotImplementedException();
        }

        public override void SetValue(object? obj, object? value, BindingFlags invokeAttr, Binder? binder, object?[]? index, CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}
