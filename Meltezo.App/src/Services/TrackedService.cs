using System;
using System.Reactive.Disposables;
using Meltezo.Common.Services;
using ReactiveUI;
using Splat;

namespace Meltezo.App.Services
{
    /// <summary>
    /// A service that logs through a tracker and releases its subscriptions when disposed.
    /// </summary>
    public abstract class TrackedService : ReactiveObject, IDisposable
    {
        protected readonly ITracker Tracker;
        protected readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

        protected TrackedService(ITracker tracker = null)
        {
            // Falls back to the Splat locator when no tracker is passed in.
            Tracker = tracker ?? Locator.Current.GetService<ITracker>();
        }

        public void Dispose()
        {
            _compositeDisposable.Dispose();
        }
    }
}
