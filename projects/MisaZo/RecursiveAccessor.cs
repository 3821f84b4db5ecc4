/*
 * Resolves dotted property paths such as "Orders.Item.Customer" against a root type and caches one
 * properties accessor per path prefix. GetAccessor walks a prefix one segment at a time and fills
 * the per-instance cache. GetPropertyInfo depends on that cache being filled before it looks up
 * the last segment. A segment named Item after a collection property steps into the collection's
 * element type, and GetByType reuses one instance per root type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MisaZo.Objects;

namespace MisaZo {
    public class RecursiveAccessor {
        public static string GetPrefix(string propertyPath) {
            return GetPrefixAndName(propertyPath).Item1;
        }

        /// <summary>
        /// Splits at the last dot: "A.B.C" gives ("A.B", "C"), and a path with no dot gives ("",
        /// path).
        /// </summary>
        public static Tuple<string, string> GetPrefixAndName(string propertyPath) {
            string prefix = "";
            string name = propertyPath;
            int separator = propertyPath.LastIndexOf(".");
            if (separator != -1) {
                prefix = propertyPath.Substring(0, separator);
                name = propertyPath.Substring(separator + 1);
            }
            return Tuple.Create(prefix, name);
        }

        /// <summary>
        /// Joins with a dot and skips empty parts: ("A", "B") gives "A.B", and ("", "B") gives "B".
        /// </summary>
        public static string Combine(string part1, string part2) {
            if (string.IsNullOrEmpty(part1)) return part2;
            if (string.IsNullOrEmpty(part2)) return part1;
            return part1 + "." + part2;
        }

        private static readonly Type[] _genericCollectionTypes = new[] {
            typeof(List<>),
            typeof(IList<>),
            typeof(ICollection<>),
            typeof(IEnumerable<>),
        };

        /// <summary>
        /// Accessor cache keyed by dotted prefix; the empty key holds the root accessor, which the
        /// constructor stores.
        /// </summary>
        private readonly Dictionary<string, IPropertiesAccessor<object>> _accessors = new Dictionary<string, IPropertiesAccessor<object>>();

        private readonly IPropertiesAccessor<object> _accessor;

        /// <summary>
        /// One instance per root type, created on first request and reused afterward.
        /// </summary>
        private static readonly Dictionary<Type, RecursiveAccessor> _recursiveAccessors = new Dictionary<Type, RecursiveAccessor>();

        public static RecursiveAccessor GetByType(Type type) {
            if (!_recursiveAccessors.TryGetValue(type, out var accessor)) {
                _recursiveAccessors[type] = accessor = new RecursiveAccessor(type);
            }
            return accessor;
        }

        public RecursiveAccessor(Type type)
            : this(AccessorManager.GetAccessor(type)) {
        }
        public RecursiveAccessor(IPropertiesAccessor<object> accessor) {
            _accessor = accessor;
            _accessors[""] = _accessor;
        }


        /// <summary>
        /// On a cache miss, builds keys one segment at a time: for "A.B" it checks "A", then "A.B".
        /// Each uncached segment is resolved as a property of the previous prefix's accessor, and
        /// the last accessor visited is returned.
        /// </summary>
        public IPropertiesAccessor<object> GetAccessor(string prefix) {
            if (!_accessors.TryGetValue(prefix, out var accessor)) {
                var names = prefix.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                var sb = new StringBuilder();
                for (int i = 0; i < names.Length; i++) {
                    var name = names[i];
                    var parentKey = sb.ToString();
                    if (sb.Length > 0) sb.Append(".");
                    sb.Append(name);
                    if (!_accessors.TryGetValue(sb.ToString(), out accessor)) {
                        var propertyInfo = GetNextPropertyInfo(parentKey, name);
                        var type = propertyInfo.PropertyType;
                        // A collection followed by an Item segment consumes both segments.
                        // "Orders.Item" is cached with the accessor of the element type, taken
                        // from the first IEnumerable<> among the type's interfaces and the type
                        // itself, so later segments resolve on the element.
                        if (typeof(IEnumerable).IsAssignableFrom(type) && i < names.Length - 1 && names[i + 1] == "Item") {
                            i++;
                            sb.Append(".Item");
                            type = type.GetInterfaces().Concat(type).First(t => typeof(IEnumerable<>).IsGenericDefinitionOf(t)).GetGenericArguments()[0];
                        }
                        _accessors[sb.ToString()] = accessor = AccessorManager.GetAccessor(type);
                    }
                }
            }
            return accessor;
        }

        public PropertyInfo GetPropertyInfo(string propertyPath) {
            Tuple<string, string> prefixAndName = GetPrefixAndName(propertyPath);
            // The result is not used, but the call fills the cache entry for the prefix that
            // GetNextPropertyInfo reads.
            var parentAccessor = GetAccessor(prefixAndName.Item1);
            return GetNextPropertyInfo(prefixAndName.Item1, prefixAndName.Item2);
        }

        private PropertyInfo GetNextPropertyInfo(string parentPath, string onePart) {
            // Requires parentPath to be cached already; the indexer throws otherwise.
            var parentAccessor = _accessors[parentPath];
            if (!parentAccessor.GetProperties().TryGetValue(onePart, out var propertyInfo)) {
                if (!string.IsNullOrEmpty(parentPath)) { // the root's own properties are all there are
                    // Falls back to properties declared only on implementations or non-abstract
                    // subclasses of the parent property's declared type, searched across all
                    // loaded assemblies, and takes the first name match.
                    var parentPropertyType = GetPropertyInfo(parentPath).PropertyType;
                    IEnumerable<Type> types;
                    if (parentPropertyType.IsInterface) {
                        types = parentPropertyType.GetImplementingClasses(AppDomain.CurrentDomain.GetAssemblies());
                    } else {
                        types = parentPropertyType.GetNonAbstractSubClasses(AppDomain.CurrentDomain.GetAssemblies());
                    }
                    var e = types.SelectMany(t => t.GetPropertiesCached());
                    propertyInfo = e.FirstOrDefault(p => p.Name == onePart);
                }
                if (propertyInfo == null) throw new ArgumentOutOfRangeException($"The property '{onePart}' was not found on accessor '{parentAccessor.GetType().Name.Replace("Accessor", "")}'.");
            }
            return propertyInfo;
        }
    }
}
