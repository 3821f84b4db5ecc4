/*
 * Adapts an action to IDisposable; every Dispose call runs the action again.
 */
using System;

namespace MisaZo.Types
{
    public class DelegateDisposable : IDisposable
    {
        private readonly Action _dispose;
        public DelegateDisposable(Action dispose)
        {
            _dispose = dispose;
        }
        public void Dispose() => _dispose();
    }
}
