/*
 * Caches custom-attribute lookups in one shared static dictionary, keyed first by member and then
 * by the pair of attribute type and inherit flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Extension methods for <see cref="MemberInfo"/>.
/// </summary>
public static class _Member_Extensions
{
    private static readonly Dictionary<MemberInfo, Dictionary<Tuple<Type, bool>, object[]>> _cache = new Dictionary<MemberInfo, Dictionary<Tuple<Type, bool>, object[]>>();

    public static object[] GetCustomAttributesCached(this MemberInfo This, Type attributeType, bool inherit)
    {
        // One lock covers both dictionary levels, because Dictionary does not support concurrent
        // writes.
        lock (_cache)
        {
            return _cache
                .GetByKeyOrAdd(This)
                .GetByKeyOrAdd(Tuple.Create(attributeType, inherit), () => This.GetCustomAttributes(attributeType, inherit));
        }
    }
}
