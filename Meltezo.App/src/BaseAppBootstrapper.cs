/*
 * Abstract bootstrapper that serves as the ReactiveUI routing screen. Its constructor creates the
 * router, registers itself in Splat as IScreen, sets the culture, then calls the subclass hooks
 * for services and pages. CreateMainPage resets navigation to the subclass main view model and
 * pushes any redirect the payload yields. It then returns a RoutedViewHost that shows the router's
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using System.Resources;

namespace Meltezo.App
{
    public abstract class BaseAppBootstrapper : ReactiveObject, IScreen
    {
        public RoutingState Router { get; protected set; }


        protected BaseAppBootstrapper(IDictionary<string, string> startingPayload)
        {
            Router = new RoutingState();
            Initialize(startingPayload);
        }

        private void Initialize(IDictionary<string, string> startingPayload)
        {
            // Registered before services and pages so anything that resolves IScreen during those
            // steps gets this instance.
            Locator.CurrentMutable.RegisterConstant(this, typeof(IScreen));
            InitializeCulture();
            InitializeServices();
            RegisterPages();
        }

        protected abstract void RegisterPages();

        protected abstract void InitializeServices();

        protected virtual void InitializeCulture()
        {
            // On other platforms the resource and thread cultures are left unchanged.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var ci = DependencyService.Get<Services.ILocalize>().GetCurrentCultureInfo();
                Resources.AppResources.Culture = ci; // set the RESX for resource localization
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
        }

        public virtual Page CreateMainPage(IDictionary<string, string> startingPayload)
        {
            // Subscribe makes the command actually run. NavigateAndReset clears the stack, so the
            // main view model becomes its root.
            this.Router.NavigateAndReset.Execute(CreateMainViewModel(startingPayload)).Subscribe();
            HandleStartingPayload(startingPayload);
            return new RoutedViewHost();
        }

        protected abstract IRoutableViewModel CreateMainViewModel(IDictionary<string, string> startingPayload);

        public virtual bool HandleStartingPayload(IDictionary<string, string> startingPayload)
        {
            if (startingPayload == null)
            {
                return false;
            }
            var redirectViewModel = CreateRedirectViewModel(startingPayload);
            // A null redirect means the payload names no page. Otherwise the redirect is pushed
            // above the current view model and true is returned.
            if (redirectViewModel != null)
            {
                this.Router.Navigate.Execute(redirectViewModel).Subscribe();
                return true;
            }
            return false;
        }

        protected abstract IRoutableViewModel CreateRedirectViewModel(IDictionary<string, string> startingPayload);
    }
}
