/*
 * Wraps an Orders instance in a hand-written OrdersProxy and places one order of ten through the
 * proxy.
 */
using System;

namespace MisaZo.Proxies
{
    internal class Test
    {
        private void foo()
        {
            Func<IOrders, IOrders> proxyCreator = (o) => new OrdersProxy(o);
            Orders backing = new Orders();
            IOrders fc = proxyCreator(backing);

            fc.AddOrder(10);
        }
    }
}
