/*
 * Reflection-based IPropertiesAccessor that looks up a PropertyInfo by name and then reads or
 * writes through it. The lookup dictionary is built once per instance from
 * AccessorFactory.GetProperties. Derived classes only supply Type;
 * GenericReflectionPropertiesAccessor takes it as a constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MisaZo.Helpers;

namespace MisaZo
{
    public abstract class BaseReflectionPropertiesAccessor<T> : IPropertiesAccessor<T>
    {
        protected abstract Type Type { get; }

        private readonly object _locker = new object();

        private Dictionary<string, PropertyInfo> _properties;

        public IEnumerable<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>> SetValueTypeProcessors { private get; set; }

        public object GetValue(T t, string fieldName)
        {
            GetProperties().TryGetValue(fieldName, out var prop);

            // An unknown name throws ArgumentException rather than returning null.
            if (prop == null)
                throw new ArgumentException("Property '" + fieldName + "' not found.");

            return prop.GetValue(t, new object[] { });
        }

        public T SetValue(T t, string fieldName, object value)
        {
            GetProperties().TryGetValue(fieldName, out var prop);

            if (prop == null)
                throw new ArgumentException("Property '" + fieldName + "' not found.");

            if (SetValueTypeProcessors != null)
            {
                // Processors run in list order, and each matching one receives the previous one's
                // output. For example, for an int property given "5", a processor matching int
                // whose converter parses strings hands 5 to SetValue.
                foreach (var processor in SetValueTypeProcessors)
                {
                    if (processor.Item1(prop.PropertyType))
                    {
                        value = processor.Item2(prop.PropertyType)(value);
                    }
                }
            }

            prop.SetValue(t, value, new object[] { });

            return t;
        }

        public IDictionary<string, PropertyInfo> GetProperties()
        {
            EnsureProperties();
            return _properties;
        }

        private void EnsureProperties()
        {
            // The dictionary is filled completely before it is assigned to _properties, so once
            // the field is non-null it holds the whole map.
            FlowHelper.LockableIf(
                () => _properties == null,
                _locker,
                () =>
                {
                    var dict = new Dictionary<string, PropertyInfo>();

                    foreach (var info in AccessorFactory.GetProperties(Type))
                    {
                        // Indexing instead of Add means a repeated name keeps the last
                        // PropertyInfo rather than throwing.
                        dict[info.Name] = info;
                    }
                    
                    _properties = dict;
                });
        }
    }

    public class GenericReflectionPropertiesAccessor : BaseReflectionPropertiesAccessor<object>
    {
        private readonly Type _type;

        public GenericReflectionPropertiesAccessor(Type type)
        {
            _type = type;
        }

        protected override Type Type
        {
            get
            {
                return _type;
            }
        }
    }
}
