/*
 * Builds once, per generic instantiation, a creator delegate from AutoProxyWrapperFactory and uses
 * it to wrap a TInterfaceChild instance as TInterfaceBase. TBase values are converted to TChild
 * with the given or a default cast.
 */
using System;
using MisaZo.Helpers;

namespace MisaZo.VarianceWrappers
{
    public static class WrapperManager<TBase, TInterfaceBase, TChild, TInterfaceChild> where TChild : TBase
    {
		private static Func<TInterfaceChild, Func<TBase, TChild>, TInterfaceBase> _wrapperCreator;
		private static readonly object _locker = new object();

        public static TInterfaceBase GetAccessor(TInterfaceChild childInterfaceInstance, Func<TBase, TChild> convert = null)
        {
            // Without a converter each TBase value is cast to TChild, which throws
            // InvalidCastException for values that are not TChild.
            if (convert == null)
                convert = x => (TChild)x;
            FlowHelper.LockableIf(() => _wrapperCreator == null, _locker, () =>
            {
                var t1 = typeof(TInterfaceBase).GetGenericTypeDefinition();
                // Both interfaces must come from the same generic definition, e.g. IList<TBase>
                // and IList<TChild>; GetGenericTypeDefinition itself throws for a non-generic
                // interface.
                if (!t1.Equals(typeof(TInterfaceChild).GetGenericTypeDefinition())) throw new ArgumentException("Interfaces cannot be different.");
                _wrapperCreator = AutoProxyWrapperFactory<TBase, TInterfaceBase, TChild, TInterfaceChild>.Create();
            });
            return _wrapperCreator(childInterfaceInstance, convert);
        }
	}
}
