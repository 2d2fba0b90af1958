/*
 * Connects the settings page's sound switch and save button to its view model while the page is
 * active, and releases both bindings when it deactivates.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Meltezo.App.Views;
using Spicy.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Spicy.App.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseReactiveContentPage<SettingsViewModel> {
        public SettingsPage () {
            InitializeComponent ();

            this.WhenActivated (WhenActivatedExecute);
        }

        private void WhenActivatedExecute (CompositeDisposable disposable) {
            // Two-way binding: toggling the switch sets PlayTimeOutSound, and changes to that
            // property move the switch.
            this.Bind (ViewModel, x => x.PlayTimeOutSound, x => x.SwitchPlayTimeOutSound.IsToggled).DisposeWith (disposable);
            this.BindCommand (ViewModel, x => x.Save, x => x.ButtonSave).DisposeWith (disposable);
        }
    }
}
