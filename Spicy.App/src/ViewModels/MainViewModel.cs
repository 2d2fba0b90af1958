/*
 * Offers a StartGame command that pushes a ParticipantsViewModel onto the router, and recreates
 * that command on each activation.
 */
using Meltezo.App.ViewModels;
using Meltezo.App.Views;
using Meltezo.Common.Services;
using DynamicData;
using Spicy.App.Services;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;

namespace Spicy.App.ViewModels
{
	public class MainViewModel : BaseTrackedViewModel
	{
		private ReactiveCommand<Unit, Unit> _startGame;

		public MainViewModel() : base()
		{
			this.WhenActivated(WhenActivatedExecute);
		}

		private void WhenActivatedExecute(CompositeDisposable disposable)
		{
			// Select maps the navigated view model to Unit, so the command's output matches its
			// declared type.
			StartGame = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => HostScreen.Router.Navigate.Execute(new ParticipantsViewModel(true, null)).Select(model => Unit.Default));
		}

		#region StartGame command

		public ReactiveCommand<Unit, Unit> StartGame
		{
			get => _startGame;
			set => this.RaiseAndSetIfChanged(ref _startGame, value);
		}

		#endregion
	}
}
