/*
 * Runs each proxied call either directly or through the ProxyOptions.MethodCall interceptor, which
 * gets the backer and the call as an Action. The value-returning overload captures its result in a
 * local that the closure sets.
 */
using System;

namespace MisaZo.Proxies
{
    public abstract class ProxyBase : IProxy
    {
        public ProxyOptions Options { protected get; set; }

        protected virtual TResult Method<TResult>(object backer, Func<TResult> action)
        {
            // Stays default(TResult) if the interceptor never runs the action.
            var res = default(TResult);
            Method(backer, () => { res = action(); });
            return res;
        }

        protected virtual void Method(object backer, Action action)
        {
            if (Options != null && Options.MethodCall != null)
            {
                Options.MethodCall(backer, action);
            }
            else
            {
                action.Invoke();
            }
        }
    }

    public class ProxyBase<T> : ProxyBase
    {
    }
}
