// Stand-in for ReactiveUI.XamForms (not served by NuGet here): a NavigationPage that shows the
// views of the registered IScreen's RoutingState, written from BaseAppBootstrapper's use of it.
using System;
using System.Linq;
using System.Reactive.Linq;
using Splat;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// Pushes and pops pages so that they match the router's stack, and pops the router when the
    /// user goes back.
    /// </summary>
    public class RoutedViewHost : NavigationPage
    {
        private readonly RoutingState _router;

        public RoutedViewHost()
        {
            _router = Locator.Current.GetService<IScreen>().Router;
            _router.NavigationChanged
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SyncPages());
            Popped += (_, __) =>
            {
                while (_router.NavigationStack.Count > Navigation.NavigationStack.Count)
                {
                    _router.NavigationStack.RemoveAt(_router.NavigationStack.Count - 1);
                }
            };
            SyncPages();
        }

        private async void SyncPages()
        {
            var viewModels = _router.NavigationStack.ToList();
            var pages = Navigation.NavigationStack;
            var same = 0;
            while (same < viewModels.Count && same < pages.Count &&
                   ReferenceEquals(((IViewFor)pages[same]).ViewModel, viewModels[same]))
            {
                same++;
            }
            // The root page stays until a page is pushed to take its place.
            while (Navigation.NavigationStack.Count > Math.Max(same, 1))
            {
                await PopAsync(false);
            }
            for (var i = same; i < viewModels.Count; i++)
            {
                var view = ViewLocator.Current.ResolveView(viewModels[i]) ??
                           throw new InvalidOperationException("No view for " + viewModels[i].GetType().FullName);
                view.ViewModel = viewModels[i];
                await PushAsync((Page)view, false);
                if (i == 0 && same == 0 && Navigation.NavigationStack.Count > 1)
                {
                    Navigation.RemovePage(Navigation.NavigationStack[0]);
                }
            }
        }
    }
}
