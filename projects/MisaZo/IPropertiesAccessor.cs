using System;
using System.Collections.Generic;
using System.Reflection;

namespace MisaZo
{
    /// <summary> Reads and writes the properties of objects of one type by name. </summary>
    public interface IPropertiesAccessor<T>
    {
        object GetValue(T t, string fieldName);
        /// <summary>
        /// Returns T so that a struct, which is passed by value, can come back with the change
        /// applied.
        /// </summary>
        T SetValue(T t, string fieldName, object value);
        IDictionary<string, PropertyInfo> GetProperties();
    }

    /// <summary> How <see cref="AccessorFactory"/> builds accessors: by reflection calls, or by compiled getters and setters. </summary>
    public enum AccessorStrategy
    {
        Reflection,
        AutoProxy,
    }
}
