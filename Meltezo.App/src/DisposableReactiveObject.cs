/*
 * Reactive object whose Dispose releases everything added to its protected CompositeDisposable.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Meltezo.App
{
    public class DisposableReactiveObject : ReactiveObject, IDisposable
    {
        protected readonly CompositeDisposable CompositeDisposable = new CompositeDisposable();

        public void Dispose()
        {
            CompositeDisposable?.Dispose();
        }
    }
}
