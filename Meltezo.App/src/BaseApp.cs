/*
 * Abstract Xamarin.Forms application base whose constructor sets Android soft input to resize,
 * runs the subclass Initialize hook, builds the bootstrapper from the starting payload and takes
 * that bootstrapper's main page. These hooks run inside the base constructor, before any derived
 * constructor body.
 */
using Meltezo.App.Services;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Meltezo.App
{
    public abstract class BaseApp : Application
    {
        protected readonly BaseAppBootstrapper Bootstrapper;

        protected BaseApp(IDictionary<string, string> startingPayload = null)
        {
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            Initialize();
            // Assigned before MainPage because CreateMainPage and HandleStartingPayload both go
            // through the bootstrapper.
            Bootstrapper = BuildBootstrapper(startingPayload);
            MainPage = Bootstrapper.CreateMainPage(startingPayload);
        }

        public abstract void Initialize();

        public abstract BaseAppBootstrapper BuildBootstrapper(IDictionary<string, string> startingPayload);

        public virtual bool HandleStartingPayload(IDictionary<string, string> startingPayload)
        {
            return Bootstrapper.HandleStartingPayload(startingPayload);
        }
    }
}
