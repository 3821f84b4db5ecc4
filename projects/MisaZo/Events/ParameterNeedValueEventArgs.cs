/*
 * Adds to NeedValueEventArgs a read-only parameter fixed at construction, so a handler sees an
 * input and answers through Value.
 */
namespace MisaZo.Events
{
    public class ParameterNeedValueEventArgs<TParameter, TValue> : NeedValueEventArgs<TValue>
    {
        private readonly TParameter _parameter;

        public ParameterNeedValueEventArgs(TParameter parameter)
        {
            _parameter = parameter;
        }
        
        public TParameter Parameter => _parameter;
    }
}
