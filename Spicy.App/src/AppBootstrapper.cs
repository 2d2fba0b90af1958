/*
 * Sets up the app at startup by filling in the base bootstrapper's hooks. It registers the views
 * in this assembly against their view models, registers lazily built singleton services in Splat's
 * locator, and supplies MainViewModel as the first screen.
 */
using Meltezo.App;
using Meltezo.App.Services;
using Meltezo.App.ViewModels;
using Meltezo.Common.Services;
using ReactiveUI;
using Spicy.App.Services;
using Spicy.App.ViewModels;
using Splat;
using LogLevel = Meltezo.Common.Services.LogLevel;
using System.Collections.Generic;
using System.Reflection;

namespace Spicy.App
{
    public class AppBootstrapper : BaseAppBootstrapper
    {
        public AppBootstrapper(IDictionary<string, string> startingPayload) : base(startingPayload)
        {

        }

        protected override void RegisterPages()
        {
            // Scans this assembly so that each view implementing IViewFor<T> can be resolved for
            // its view model when routing.
            Locator.CurrentMutable.RegisterViewsForViewModels(Assembly.GetAssembly(GetType()));
        }

        protected override void InitializeServices()
        {
            // Each lazy singleton is built on first resolve and then reused. The database is
            // registered under its concrete type, so callers must resolve it as
            // SQLiteAsyncDatabase.
            Locator.CurrentMutable.RegisterLazySingleton(() => new DefaultTracker(LogLevel.Warning),
                typeof(ITracker));

            Locator.CurrentMutable.RegisterLazySingleton(() => new AppConstants(),
                typeof(IAppConstants));

            Locator.CurrentMutable.RegisterLazySingleton(() => new SQLiteAsyncDatabase("SpicyData.db"),
                typeof(SQLiteAsyncDatabase));

            Locator.CurrentMutable.RegisterLazySingleton(() => new GameService(null),
                typeof(IGameService));
        }

        protected override IRoutableViewModel CreateMainViewModel(IDictionary<string, string> startingPayload)
        {
            return new MainViewModel();
        }

        protected override IRoutableViewModel CreateRedirectViewModel(IDictionary<string, string> startingPayload)
        {
            return null;
        }
    }
}
