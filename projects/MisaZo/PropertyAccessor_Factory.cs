/*
 * Builds IPropertiesAccessor instances that read and write properties by name. The static
 * Strategy, which every AccessorFactory<T> shares through the base class, chooses between a
 * reflection accessor and one made by AutoProxyAccessorFactory, and both receive the same
 * processor list. The non-generic Create also sends IDictionary<,> and Dictionary<,> types to a
 * key-based accessor. GetProperties decides which PropertyInfo set the reflection accessors
 * expose, and CreateGetter and CreateSetter emit IL delegates for a single property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MisaZo.Helpers;
using MisaZo.Objects;
using MisaZo.PropertiesAccessors;
using MisaZo.Types;

namespace MisaZo
{
    public class AccessorFactory
    {
        public static AccessorStrategy Strategy { get; set; }

        /// <summary>
        /// One list is shared by every accessor created. Reflection accessors keep this same
        /// reference, so a processor added later also reaches accessors that already exist.
        /// </summary>
        protected static readonly List<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>> _setValueTypeProcessors = new List<Tuple<Predicate<Type>, Func<Type, Func<object, object>>>>();

        public static void AddSetValueTypeProcessor(Predicate<Type> isMatching, Func<Type, Func<object, object>> getConverter)
        {
            _setValueTypeProcessors.Add(Tuple.Create(isMatching, getConverter));
        }

        public static IPropertiesAccessor<object> Create(Type entityType)
        {
            // Only these exact generic definitions match; a subclass of Dictionary<,> or any other
            // IDictionary<,> implementation falls through to Strategy.
            if (entityType.IsGenericType && (entityType.GetGenericTypeDefinition() == typeof(IDictionary<,>) || entityType.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                return new DictionaryAccessor();

            switch (Strategy)
            {
                case AccessorStrategy.Reflection:
                    return new GenericReflectionPropertiesAccessor(entityType) { SetValueTypeProcessors = _setValueTypeProcessors };

                case AccessorStrategy.AutoProxy:
                    return (IPropertiesAccessor<object>)AutoProxyAccessorFactory.Create(entityType, typeof(IPropertiesAccessor<object>), typeof(object), _setValueTypeProcessors);

                default:
                    throw new ArgumentOutOfRangeException("Strategy");
            }
        }

        private class DictionaryAccessor : IPropertiesAccessor<object>
        {
            public object GetValue(object t, string fieldName)
            {
                var dict = (IDictionary)t;

                // A missing key yields null instead of throwing, unlike the reflection accessors.
                if (dict.Contains(fieldName))
                    return dict[fieldName];

                return null;
            }

            public object SetValue(object t, string fieldName, object value)
            {
                var dict = (IDictionary)t;
                dict[fieldName] = value;
                return t;
            }

            /// <summary>
            /// This is empty, so property-driven code such as AccessorManager.Copy finds nothing to
            /// copy for a dictionary.
            /// </summary>
            public IDictionary<string, PropertyInfo> GetProperties()
            {
                return new Dictionary<string, PropertyInfo>();
            }
        }

        internal static PropertyInfo[] GetProperties(Type entityType)
        {
            // For an interface, properties are gathered by walking GetInterfaces out from the
            // interface itself.
            if (entityType.IsInterface)
                return new[] { entityType }.SelectRecursive(t => t.GetInterfaces()).SelectMany(t => t.GetPropertiesCached()).ToArray();
            else
            {
                var properties = new List<PropertyInfo>();
                properties.AddRange(entityType.GetPropertiesCached());

                // For an abstract class, properties declared only on concrete subclasses in every
                // loaded assembly are added once per name, mapped to their most base definition.
                // For example, two unrelated subclasses that each declare Radius add a single
                // Radius.
                if (entityType.IsAbstract)
                    properties.AddRange(entityType.GetNonAbstractSubClasses(AppDomain.CurrentDomain.GetAssemblies()) // Get all subclasses in all assemblies
                        .SelectMany(t => t.GetPropertiesCached()) // Get all properties of those classes
                        .Where(p => !p.DeclaringType.IsAssignableFrom(entityType)) // Exclude properties of the current type
                        .GroupBy(p => p.Name) // Group by names so that there won't be dublicates
                        .Select(g => g.First().GetMostBaseDefinition()));

                return properties.ToArray();
            }
        }
    }

    public class AccessorFactory<T> : AccessorFactory
    {
        public static IPropertiesAccessor<T> Create()
        {
            switch (Strategy)
            {
                case AccessorStrategy.Reflection:
                    // Unlike the non-generic Create, this makes no dictionary check, so a
                    // dictionary T goes straight to the chosen strategy.
                    return new ReflectionPropertiesAccessor<T>() { SetValueTypeProcessors = _setValueTypeProcessors };

                case AccessorStrategy.AutoProxy:
                    return (IPropertiesAccessor<T>)AutoProxyAccessorFactory.Create(typeof(T), typeof(IPropertiesAccessor<T>), typeof(T), _setValueTypeProcessors);

                default:
                    throw new ArgumentOutOfRangeException("Strategy");
            }
        }

        public static Func<T, object> CreateGetter(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            var prop = Info.Of<T>().Property(property);

            var m = new ILMethodTypedSyncReturn<T, object>($"GetProperty_{property.Name}");
            // The emitted method reads the property from argument 0 and boxes it when it is a
            // value type, so the delegate returns object.
            m.Return(m.Typeless.BoxIfValueTyped(m.GetProperty(m.GetArgument0(), property).Typeless).ToTyped<object>());

            return m.CreateDelegate();
        }

        public static Action<T, object> CreateSetter(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            var prop = Info.Of<T>().Property(property);

            var m = new ILMethodVoid<T, object>($"SetProperty_{property.Name}");
            // Argument 1 is cast, or unboxed for a value-type property, to the property's type
            // before the setter is called.
            m.Typeless.SetProperty(m.GetArgument0().Typeless, prop, m.Typeless.CastOrUnbox(m.GetArgument1().Typeless, prop.PropertyType));
            m.Return();

            return m.CreateDelegate();
        }
    }
}
