/*
 * Connects an add-participant form to its view model each time the page is activated. The name,
 * gender picker and two "plays with" switches bind both ways, validation messages flow one way
 * into error fields, and two buttons run the save commands. Every binding is added to the
 * activation's disposable, so all are released when the page deactivates.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Meltezo.App.Models;
using Meltezo.App.ViewModels;
using Meltezo.App.Views;
using ReactiveUI;
using Spicy.App.ViewModels;
using Xamarin.Forms.Xaml;

namespace Spicy.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddParticipantPage : BaseReactiveContentPage<AddParticipantViewModel>
	{
		public AddParticipantPage()
		{
			InitializeComponent();

			// Bindings are built on each activation, not once in the constructor.
			this.WhenActivated(WhenActivatedExecute);
		}

		void WhenActivatedExecute(CompositeDisposable disposable)
		{
			this.Bind(
				ViewModel,
				x => x.Name,
				x => x.EntryName.Text
			).DisposeWith(disposable);

			// Shows whatever the view model's Errors holds under the exact key "Name".
			this.OneWayBind(
				ViewModel,
				x => x.Errors["Name"],
				x => x.EntryName.ErrorText
			).DisposeWith(disposable);

			this.OneWayBind(
				ViewModel,
				x => x.GenderOptions,
				x => x.PickerGender.ItemsSource
			).DisposeWith(disposable);

			this.Bind(
				ViewModel,
				x => x.Gender,
				x => x.PickerGender.SelectedItem
			).DisposeWith(disposable);

			this.Bind(
				ViewModel,
				x => x.PlaysWithMen,
				x => x.SwitchPlaysWithMale.IsToggled
			).DisposeWith(disposable);

			this.OneWayBind(
				ViewModel,
				x => x.Errors["PlaysWithMen"],
				x => x.ErrorLabelPlaysWithMale.ErrorText
			).DisposeWith(disposable);

			this.Bind(
				ViewModel,
				x => x.PlaysWithWomen,
				x => x.SwitchPlaysWithFemale.IsToggled
			).DisposeWith(disposable);

			this.OneWayBind(
				ViewModel,
				x => x.Errors["PlaysWithWomen"],
				x => x.ErrorLabelPlaysWithFemale.ErrorText
			).DisposeWith(disposable);

			// BindCommand also keeps the button's enabled state in step with the command's ability
			// to execute.
			this.BindCommand(
				ViewModel,
				x => x.Save,
				x => x.ButtonSave
			).DisposeWith(disposable);

			this.BindCommand(
				ViewModel,
				x => x.SaveAndAdd,
				x => x.ButtonSaveAndAdd
			).DisposeWith(disposable);
		}
	}
}
