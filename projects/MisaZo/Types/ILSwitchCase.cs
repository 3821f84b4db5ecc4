/*
 * Pairs a switch constant with the block emitted when the value matches it.
 */
using System;

namespace MisaZo.Types
{
    public class ILSwitchCase<T>
    {
        public ILSwitchCase(T constant, Action block)
        {
            Constant = constant;
            Block = block;
        }
        public T Constant { get; }
        public Action Block { get; }
    }
}
