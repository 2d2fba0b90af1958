/*
 * Main page that ties the view model's StartGame command to the start button while the page is
 * active, and colours the bar of its parent navigation page from app-wide resources.
 */
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using Spicy.App.ViewModels;
using Meltezo.App.Views;
using ReactiveUI;

namespace Spicy.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BaseReactiveContentPage<MainViewModel>
    {
        public MainPage()
        {
            InitializeComponent();

            // The bindings made in the callback are disposed each time the page deactivates, and
            // made again on the next activation.
            this.WhenActivated(WhenActivatedExecute);
        }

        private void WhenActivatedExecute(CompositeDisposable disposable)
        {
            this
                .BindCommand(ViewModel, x => x.StartGame, x => x.StartGameButton)
                .DisposeWith(disposable);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The bar is styled only when the page sits directly inside a NavigationPage; any
            // other parent is left unchanged.
            if (Parent is NavigationPage navigationPage)
            {
                // The resource lookup fails if the key is missing, and the cast fails if the value
                // is not a Color.
                navigationPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorToolbarBackground"];
                navigationPage.BarTextColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorMainForeground"];
            }
        }
    }
}
