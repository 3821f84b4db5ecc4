/*
 * A hand-written IOrders proxy with the same shape as the one ProxyCreatorFactory emits. Each call
 * packs its target and arguments into a small closure object and turns the closure's method into
 * an Action or Func<int>. It then passes the backer and that delegate to the inherited Method, and
 * GetOrder returns whatever Method returns.
 */
using System;

namespace MisaZo.Proxies
{
    internal class OrdersProxy : ProxyBase, IOrders
    {
        private IOrders _backer;

        public OrdersProxy(IOrders backer)
        {
            _backer = backer;
        }

        public void AddOrder(int quantity)
        {
            AddOrder_Closure closure = new AddOrder_Closure(this, quantity);
            Action action = closure.Action;

            Method(_backer, action);
        }

        public int GetOrder()
        {
            GetOrder_Closure closure = new GetOrder_Closure(this);
            Func<int> func = closure.Action;

            return Method(_backer, func);
        }

        /// <summary>
        /// Keeps the proxy and the quantity, so the AddOrder call can later run as a parameterless
        /// Action.
        /// </summary>
        private class AddOrder_Closure
        {
            private OrdersProxy _proxy;
            private int _quantity;

            public AddOrder_Closure(OrdersProxy proxy, int quantity)
            {
                _proxy = proxy;
                _quantity = quantity;
            }

            public void Action()
            {
                _proxy._backer.AddOrder(_quantity);
            }
        }

        private class GetOrder_Closure
        {
            private OrdersProxy _proxy;

            public GetOrder_Closure(OrdersProxy proxy)
            {
                _proxy = proxy;
            }

            public int Action()
            {
                return _proxy._backer.GetOrder();
            }
        }
    }
}
