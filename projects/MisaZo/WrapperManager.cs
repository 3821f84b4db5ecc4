/*
 * Returns a wrapper that exposes childInstance through the TBase form of a generic interface,
 * building one factory per interface for each TBase/TChild pair and caching it for later calls.
 */
using System;
using System.Collections.Generic;

namespace MisaZo
{
    public class WrapperManager<TBase, TChild> where TChild : TBase
    {
        public static object GetAccessor(Type genericInterface, object childInstance, Func<TBase, TChild> convert)
        {
            Func<object, Func<TBase, TChild>, object> factoryMethod;

            if (!_wrappers.TryGetValue(genericInterface, out factoryMethod))
            {
                lock (_wrappers)
                {
                    // Checked again under the lock so that two threads that both missed the cache
                    // do not both generate a type.
                    if (!_wrappers.TryGetValue(genericInterface, out factoryMethod))
                    {
                        _wrappers[genericInterface] = factoryMethod = VarianceWrappers.AutoProxyWrapperFactory<TBase, TChild>.Create(genericInterface);
                    }
                }
            }
            return factoryMethod(childInstance, convert);
        }

        private static readonly Dictionary<Type, Func<object, Func<TBase, TChild>, object>> _wrappers = new Dictionary<Type, Func<object, Func<TBase, TChild>, object>>();

    }
}
