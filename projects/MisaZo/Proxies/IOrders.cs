/*
 * Keeps a running total of ordered quantities by adding each call's quantity to one integer
 * counter.
 */
namespace MisaZo.Proxies
{
    internal class Orders : IOrders
    {
        private int _order = 0;

        public void AddOrder(int quantity)
        {
            _order += quantity;
        }

        public int GetOrder()
        {
            return _order;
        }
    }
}
