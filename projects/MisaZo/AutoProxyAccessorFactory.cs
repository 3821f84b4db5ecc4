/*
 * Builds an IPropertiesAccessor<T> for an entity type whose property reads and writes go through
 * delegates compiled once from expression trees. Create closes CompiledPropertiesAccessor over
 * tType by reflection and passes on the entity type and the processors. The constructor takes the
 * properties from AccessorFactory.GetProperties and keeps one per name. It compiles a getter for
 * each readable one without index parameters and a setter for each writable one on a reference
 * type. SetValue runs the value through the matching processors before the compiled setter assigns
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LinqExpression = System.Linq.Expressions.Expression;

namespace MisaZo
{
    /// <summary> Creates property accessors whose getters and setters are compiled delegates instead of reflection calls. </summary>
    public static class AutoProxyAccessorFactory
    {
        /// <summary>
        /// tType only fixes T; entityType and setValueTypeProcessors become the constructor
        /// arguments.
        /// </summary>
        public static object Create(Type entityType, Type accessorType, Type tType, IEnumerable<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>> setValueTypeProcessors)
            => Activator.CreateInstance(typeof(CompiledPropertiesAccessor<>).MakeGenericType(tType), entityType, setValueTypeProcessors);

        private class CompiledPropertiesAccessor<T> : IPropertiesAccessor<T>
        {
            private readonly Dictionary<string, PropertyInfo> _properties;
            private readonly Dictionary<string, Func<object, object>> _getters = new Dictionary<string, Func<object, object>>();
            private readonly Dictionary<string, Action<object, object>> _setters = new Dictionary<string, Action<object, object>>();
            private readonly IEnumerable<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>> _setValueTypeProcessors;

            public CompiledPropertiesAccessor(Type entityType, IEnumerable<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>> setValueTypeProcessors)
            {
                _setValueTypeProcessors = setValueTypeProcessors;
                // Grouping by name keeps ToDictionary from throwing when two properties share a
                // name, such as a base property hidden by a new one; the first in GetProperties'
                // order wins.
                _properties = AccessorFactory.GetProperties(entityType).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
                // Indexers get no delegates, so GetValue and SetValue throw for them, though
                // GetProperties still lists them.
                foreach (var property in _properties.Values.Where(p => p.GetIndexParameters().Length == 0))
                {
                    var obj = LinqExpression.Parameter(typeof(object));
                    var value = LinqExpression.Parameter(typeof(object));
                    // The object is cast to the declaring type, so calling a delegate with an
                    // object of another type throws InvalidCastException.
                    var typed = LinqExpression.Convert(obj, property.DeclaringType);
                    if (property.CanRead)
                        _getters[property.Name] = LinqExpression.Lambda<Func<object, object>>(LinqExpression.Convert(LinqExpression.Property(typed, property), typeof(object)), obj).Compile();
                    // A property declared on a value type gets no setter, so SetValue throws
                    // ArgumentException for it.
                    if (property.CanWrite && !property.DeclaringType.IsValueType)
                        _setters[property.Name] = LinqExpression.Lambda<Action<object, object>>(LinqExpression.Assign(LinqExpression.Property(typed, property), LinqExpression.Convert(value, property.PropertyType)), obj, value).Compile();
                }
            }

            /// <summary>
            /// An unknown name, a write-only property or an indexer has no getter and throws
            /// ArgumentException.
            /// </summary>
            public object GetValue(T t, string fieldName)
                => _getters.TryGetValue(fieldName, out var getter) ? getter(t) : throw new ArgumentException("Property '" + fieldName + "' not found.");

            public T SetValue(T t, string fieldName, object value)
            {
                if (!_setters.TryGetValue(fieldName, out var setter))
                    throw new ArgumentException("Property '" + fieldName + "' not found.");
                // Each processor whose predicate accepts the property type runs in order on the
                // previous one's result. With two matching processors, the second gets the first
                // one's output. A null list means no processing.
                foreach (var processor in _setValueTypeProcessors ?? Enumerable.Empty<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>>())
                    if (processor.Item1(_properties[fieldName].PropertyType))
                        value = processor.Item2(_properties[fieldName].PropertyType)(value);
                // The setter converts to the property type, so a value still of another type
                // throws when the delegate runs.
                setter(t, value);
                return t;
            }

            /// <summary>
            /// The live dictionary is returned, not a copy.
            /// </summary>
            public IDictionary<string, PropertyInfo> GetProperties() => _properties;
        }
    }
}
