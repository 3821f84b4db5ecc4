/*
 * Builds the proxy-creating delegate once per TInterface under a lock, then wraps each backer and
 * sets its options through IProxy.
 */
using System;
using MisaZo.Helpers;

namespace MisaZo.Proxies
{
	public static class ProxyManager<TInterface>
    {
		private static readonly object _proxyCreatorLocker = new object();
		
		/// <summary>
		/// Static fields of a generic class are separate for each TInterface, so each interface
		/// caches its own creator.
		/// </summary>
		private static Func<TInterface, TInterface> _proxyCreator;

		public static TInterface GetProxy(TInterface backer, ProxyOptions options)
		{
			FlowHelper.LockableIf(() => _proxyCreator == null, _proxyCreatorLocker, () =>
			{
				_proxyCreator = new ProxyCreatorFactory<TInterface>().CreateFactory();
			});

			var res = _proxyCreator(backer);

			IProxy proxy = (IProxy)res;

			proxy.Options = options;

			return res;
		}
	}
}
