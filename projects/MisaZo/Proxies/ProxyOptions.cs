/*
 * Per-proxy settings: a callback that receives an object and an Action.
 */
using System;

namespace MisaZo.Proxies
{
    public class ProxyOptions
    {
        public Action<object, Action> MethodCall { get; set; }
    }
}
