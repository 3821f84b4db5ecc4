/*
 * Keeps each assembly's GetTypes result in a static dictionary keyed by assembly, passing GetTypes
 * as the factory to GetByKeyOrAdd.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class _Assembly_Extensions
{
    static Dictionary<Assembly, Type[]> _assemblyTypes = new Dictionary<Assembly, Type[]>();
    public static Type[] GetTypesCached(this Assembly This)
    {
        return _assemblyTypes.GetByKeyOrAdd(This, () => This.GetTypes());
    }
}
