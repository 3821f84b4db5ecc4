/*
 * Collects disposables and disposes them in the reverse order of adding. The list is kept
 * afterwards, and an exception from one Dispose stops the rest.
 */
using System;
using System.Collections.Generic;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class DisposablesTracker : IDisposablesTracker, IDisposable
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public void Add(IDisposable disposable) => _disposables.Add(disposable);

        public void Dispose()
        {
            for (int i = _disposables.Count - 1; i >= 0; i--)
            {
                var disposable = _disposables[i];
                disposable.Dispose();
            }
        }
    }
}
