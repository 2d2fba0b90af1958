/*
 * Application class for the Spicy app: constructors pass an optional starting payload to the base,
 * Initialize loads the compiled XAML and starts version tracking, and BuildBootstrapper wraps the
 * payload in an AppBootstrapper.
 */
using System.Collections.Generic;
using Meltezo.App;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Spicy.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : BaseApp
    {
        /// <summary>
        /// Parameterless form passes a null payload.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IDictionary<string, string> startingPayload = null) : base(startingPayload)
        {
        }

        public override void Initialize()
        {
            InitializeComponent();
            // Records the running version and build so Xamarin.Essentials can later report first
            // launches and earlier versions.
            VersionTracking.Track();
        }

        public override BaseAppBootstrapper BuildBootstrapper(IDictionary<string, string> startingPayload)
        {
            return new AppBootstrapper(startingPayload);
        }
    }
}
