using System;
using System.Collections.Generic;

namespace MisaZo.Json
{
    /// <summary>
    /// JsonSerializer looks up SerializedPropertyNames by the exact runtime type of the object. An
    /// entry for a base type does not restrict instances of derived types.
    /// </summary>
    public class JsonSerializeOptions
    {
        /// <summary>
        /// Whether or not to ignore properties that are null.
        /// </summary>
        public bool IgnoreNullProperties { get; set; }

        /// <summary>
        /// The list of the names of the properties to exclusively serialize for each type. If a serialized type is
        /// not present in the dictionary, it will be serialized per usual.
        /// </summary>
        public IDictionary<Type, IList<string>> SerializedPropertyNames { get; set; } = new Dictionary<Type, IList<string>>();

        /// <summary>
        /// Whether or not to ignore <see cref="System.Reflection.MemberInfo"/> properties. Enabled by default.
        /// </summary>
        public bool IgnoreMemberInfoProperties { get; set; } = true;

        /// <summary>
        /// Whether or not to ignore <see cref="Delegate"/> properties.
        /// </summary>
        public bool IgnoreDelegateProperties { get; set; } = true;

        /// <summary>
        /// For each type serialized, this dictates what child or derived types to serialize.
        /// </summary>
        public Dictionary<Type, List<Type>> ChildTypesByBaseType { get; set; } = new Dictionary<Type, List<Type>>();
    }
}
