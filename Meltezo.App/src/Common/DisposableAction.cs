using System;
using System.Threading;

namespace Meltezo.Common
{
    /// <summary>
    /// Runs its action on the first Dispose only.
    /// </summary>
    public class DisposableAction : IDisposable
    {
        private Action _action;

        public DisposableAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _action, null)?.Invoke();
        }
    }
}
