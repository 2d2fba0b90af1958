/*
 * Shows a view model's participants in a list and wires its Start, Continue and Add commands to
 * two buttons and a toolbar item. The bindings are created on each activation and collected in one
 * CompositeDisposable, so they are disposed together on deactivation.
 */
using Spicy.App.ViewModels;
using ReactiveUI;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DynamicData.Binding;
using Meltezo.App.Views;

namespace Spicy.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParticipantsPage : BaseReactiveContentPage<ParticipantsViewModel>
    {
        public ParticipantsPage()
        {
            InitializeComponent();
            // Registered after InitializeComponent so the named controls the bindings use already
            // exist.
            this.WhenActivated(WhenActivatedExecute);
        }
        private void WhenActivatedExecute(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            // One-way only: the list takes Participants as its ItemsSource but never writes back
            // to the view model.
            this.OneWayBind(ViewModel, x => x.Participants, x => x.ListViewParticipants.ItemsSource).DisposeWith(disposable);
            // BindCommand also ties each control's enabled state to its command's CanExecute.
            this.BindCommand(ViewModel,x=>x.Start,x=>x.ButtonStart).DisposeWith(disposable);
            this.BindCommand(ViewModel,x=>x.Continue,x=>x.ButtonContinue).DisposeWith(disposable);
            this.BindCommand(ViewModel,x=>x.Add,x=>x.ToolbarItemAdd).DisposeWith(disposable);
            // Continue's CanExecute drives the button's visibility, so the button shows only when
            // continuing is possible.
            this.WhenAnyObservable(x => x.ViewModel.Continue.CanExecute).BindTo(this, x => x.ButtonContinue.IsVisible).DisposeWith(disposable);
        }
    }
}
