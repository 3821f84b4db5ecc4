/*
 * AccessorManager splits property paths into parts and joins them back, and caches one accessor
 * per runtime type for copying by name. AccessorManager<T> does the same per compile-time T. It
 * also caches IL-compiled getter and setter delegates keyed by PropertyInfo, which
 * CreatePropertyRef combines into a Ref bound to one object.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MisaZo.Helpers;
using System;
using System.Text;

namespace MisaZo
{
    public class AccessorManager
    {
        public static string[] GetParts(string propertyPath)
        {
            // Each match contributes the text of its Part group, in order, and any text that no
            // alternative matches is skipped without error.
            var parts = _rgxPropertyPath.Matches(propertyPath).Cast<Match>().Select(m => m.Groups["Part"].Value).ToArray();
            return parts;
        }

        public static string GetStringPath(IEnumerable<string> parts)
        {
            var stringBuilder = new StringBuilder();
            AppendStringPath(stringBuilder, parts);
            return stringBuilder.ToString();
        }

        public static void AppendStringPath(StringBuilder stringBuilder, IEnumerable<string> parts)
        {
            var first = true;

            foreach (var part in parts)
            {
                // Numeric parts are indexes: -1 becomes the Item member and any other number
                // becomes a bracket. For example, ["Orders", "2", "Name"] gives Orders[2].Name and
                // ["List", "-1"] gives List.Item.
                if (int.TryParse(part, out var index))
                {
                    if (index == -1)
                    {
                        if (!first)
                            stringBuilder.Append('.');

                        stringBuilder.Append("Item");
                    }
                    else
                    {
                        stringBuilder.Append('[');
                        stringBuilder.Append(index);
                        stringBuilder.Append(']');
                    }
                }
                else
                {
                    if (!first)
                        stringBuilder.Append('.');

                    stringBuilder.Append(part);
                }

                // A dot is placed before a name only after the first part, so a leading index
                // yields "[0]" with nothing before it.
                if (first)
                    first = false;
            }
        }

        /// <summary>
        /// Every alternative names its capture Part, so GetParts reads one group whichever branch
        /// matched.
        /// </summary>
        private static readonly Regex _rgxPropertyPath = new Regex(RegexHelper.OR(
            RegexHelper.Group(RegexHelper.OR(@"\A", RegexHelper.Text("."))) +
            RegexHelper.ZeroOrMore(@"\s") +
            RegexHelper.Group(RegexHelper.Characters("a-zA-Z_") + RegexHelper.ZeroOrMore(RegexHelper.Characters("a-zA-Z_0-9")), "Part"),
            RegexHelper.Text("[") + RegexHelper.Group(RegexHelper.OR(RegexHelper.Group(RegexHelper.OneOrMore(@"\d"), "Part"), RegexHelper.Text(@"""") + RegexHelper.Group(RegexHelper.ZeroOrMore(RegexHelper.NotCharacters(@"""")), "Part") + RegexHelper.Text(@""""))) + RegexHelper.Text("]")
        ));

        /// <summary>
        /// A plain Dictionary; it is passed to FlowHelper.LockableIf as the lock object in
        /// GetAccessor.
        /// </summary>
        private static readonly Dictionary<Type, IPropertiesAccessor<object>> _accessors = new Dictionary<Type, IPropertiesAccessor<object>>();

        public static IPropertiesAccessor<object> GetAccessor(Type type)
        {
            IPropertiesAccessor<object> res = null;

            // res is set either by a successful TryGetValue or by the creation step, so the
            // returned value covers both paths.
            FlowHelper.LockableIf(
                () => !_accessors.TryGetValue(type, out res),
                _accessors,
                () => { _accessors[type] = res = AccessorFactory.Create(type); });

            return res;
        }

        public static void Copy(object source, object dest)
        {
            // The accessor comes from the source's runtime type and is also used to write dest, so
            // dest needs the same properties. Indexers and read-only or write-only properties are
            // skipped.
            var accessor = GetAccessor(source.GetType());

            foreach (var prop in accessor.GetProperties().Values)
            {
                if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    var value = accessor.GetValue(source, prop.Name);
                    accessor.SetValue(dest, prop.Name, value);
                }
            }
        }
    }

    public class AccessorManager<T>
    {
        private static IPropertiesAccessor<T> _accessor;

        public static IPropertiesAccessor<T> GetAccessor()
        {
            // Created lazily once per closed T, with no lock around the check.
            if (_accessor == null)
            {
                _accessor = AccessorFactory<T>.Create();
            }

            return _accessor;
        }

        public static void Copy(T source, T dest)
        {
            var accessor = GetAccessor();

            foreach (var prop in accessor.GetProperties().Values)
            {
                if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    var value = accessor.GetValue(source, prop.Name);
                    accessor.SetValue(dest, prop.Name, value);
                }
            }
        }

        /// <summary>
        /// Keyed by PropertyInfo, so different lambdas that name the same property share one
        /// compiled delegate.
        /// </summary>
        private static readonly ConcurrentDictionary<PropertyInfo, Func<T, object>> _getters = new ConcurrentDictionary<PropertyInfo, Func<T, object>>();
        private static readonly ConcurrentDictionary<PropertyInfo, Action<T, object>> _setters = new ConcurrentDictionary<PropertyInfo, Action<T, object>>();

        public static Func<T, object> GetGetter(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            return _getters.GetOrAdd(Info.Of<T>().Property(property), dummy => AccessorFactory<T>.CreateGetter(property));
        }

        public static Action<T, object> GetSetter(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            return _setters.GetOrAdd(Info.Of<T>().Property(property), dummy => AccessorFactory<T>.CreateSetter(property));
        }

        public static Types.Ref<TProperty> CreatePropertyRef<TProperty>(T obj, System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            var getter = GetGetter(property);
            var setter = GetSetter(property);

            // The Ref captures obj and both delegates. Reads cast the boxed result to TProperty,
            // so TProperty has to match the property's type.
            return new Types.Ref<TProperty>(() => (TProperty)getter(obj), value => setter(obj, value));
        }
    }
}
