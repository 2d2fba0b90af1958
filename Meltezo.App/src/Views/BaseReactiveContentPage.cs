/*
 * Generic reactive page base that answers the shared Errors and Confirm interactions with alert
 * dialogs while the page is activated.
 */
using System.Reactive.Disposables;
using Meltezo.App.Interactions;
using Meltezo.App.Resources;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;

namespace Meltezo.App.Views
{
    public abstract class BaseReactiveContentPage<TViewModel> : ReactiveContentPage<TViewModel> where TViewModel : class
    {
        protected BaseReactiveContentPage()
        {
            this.WhenActivated(disposable =>
            {
                // Handlers are disposed with the activation, so a page stops answering once it is
                // deactivated. The accept button maps to Retry and cancel maps to Abort.
                Interactions.Interactions.Errors.RegisterHandler(async interaction =>
                {
                    var result = await this.DisplayAlert(AppResources.Error,
                        interaction.Input.Message,
                        AppResources.RETRY, AppResources.ABORT);
                    interaction.SetOutput(result ? ErrorRecoveryOption.Retry : ErrorRecoveryOption.Abort);
                }).DisposeWith(disposable);
                Interactions.Interactions.Confirm.RegisterHandler(async interaction =>
                {
                    var result = await this.DisplayAlert(AppResources.Confirm,
                        interaction.Input,
                        AppResources.YES, AppResources.NO);
                    // Outputs true when the user taps YES and false for NO.
                    interaction.SetOutput(result);
                }).DisposeWith(disposable);
            });
        }
        
        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
