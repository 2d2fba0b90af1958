/*
 * Exposes a game service's turn, timer and level state, along with its commands, to a view, and
 * rebuilds these bindings on every activation. On activation it takes the command instances
 * straight from the service and turns the service's CurrentTurn, RemainingTime, IsTimerRunning and
 * CurrentLevel into read-only properties. It also loads a sound that plays when the service
 * signals TimeIsUp, and builds Cancel and GoToSettings, both of which execute Pause before
 * navigating. Subscriptions and the audio player are tied to the activation's disposable, so they
 * end on deactivation. If the service has no turn yet, activation asks it for the first one.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Meltezo.App.ViewModels;
using Meltezo.App.Views;
using Meltezo.Common.Services;
using DynamicData;
using MvvmValidation;
using Plugin.SimpleAudioPlayer;
using ReactiveUI;
using Spicy.App.Services;
using Spicy.App.Models;
using Splat;
using Xamarin.Essentials;

namespace Spicy.App.ViewModels
{
	public class GameViewModel : BaseTrackedViewModel
	{
		protected readonly IGameService GameService;
		/// <summary>
		/// Loaded into a fresh player on each activation.
		/// </summary>
		private const string TimesupSoundFileName = "timesup.mp3";
		private ISimpleAudioPlayer _timeIsUpPlayer;

		public GameViewModel(IGameService gameService = null)
		{
			// Resolves the service from Splat's locator when none is passed in.
			GameService = gameService ?? Splat.Locator.Current.GetService<IGameService>();

			this.WhenActivated(WhenActivatedExecute);
		}

		public override string UrlPathSegment => "Game";

		/// <summary>
		/// Before the first activation the helper fields are null, so these return null and 0.
		/// </summary>
		public Turn CurrentTurn => _currentTurn?.Value;
		public int CurrentLevel => _currentLevel?.Value ?? 0;

		private void WhenActivatedExecute(CompositeDisposable disposable)
		{
			// The commands are the service's own instances, so their can-execute and running state
			// are shared with anything else using the service.
			Start = GameService.Start;

			// StartWith seeds the property with the turn the service already holds, so a view
			// bound at activation sees it at once.
			_currentTurn = GameService.WhenAnyValue(x => x.CurrentTurn).StartWith(GameService.CurrentTurn).ToProperty(this, x => x.CurrentTurn).DisposeWith(disposable);
			_remainingTime = GameService.WhenAnyValue(x => x.RemainingTime).ToProperty(this, x => x.RemainingTime).DisposeWith(disposable);
			_isTimerRunning = GameService.WhenAnyValue(x => x.IsTimerRunning).ToProperty(this, x => x.IsTimerRunning).DisposeWith(disposable);
			_currentLevel = GameService.WhenAnyValue(x => x.CurrentLevel).ToProperty(this, x => x.CurrentLevel).DisposeWith(disposable);

			Next = GameService.Next;
			Pause = GameService.Pause;
			Skip = GameService.Skip;
			ChangeLevelUp = GameService.ChangeLevelUp;
			ChangeLevelDown = GameService.ChangeLevelDown;

			Cancel = ReactiveCommand.Create<Unit, Unit>(OnCancelExecute);

			// A new player is created and loaded on each activation, and released on deactivation.
			_timeIsUpPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer().DisposeWith(disposable);
			_timeIsUpPlayer.Load(TimesupSoundFileName);

			// The sound plays only when the "PlayTimeOutSound" preference is true; a preference
			// that was never set counts as true.
			GameService.TimeIsUp.Subscribe(_ =>
			{
				var isAudioEnabled = Preferences.Get("PlayTimeOutSound", true);
				if (isAudioEnabled) _timeIsUpPlayer.Play();
			}).DisposeWith(disposable);

			// Pause runs fire-and-forget before the settings page is pushed, so the timer is
			// stopped while the game page is hidden.
			GoToSettings = ReactiveCommand.Create<Unit, Unit>(_ =>
			{
				Pause.Execute().Subscribe();
				HostScreen.Router.Navigate.Execute(new SettingsViewModel()).Subscribe();
				return Unit.Default;
			});

			// Runs after the property bindings are set up, so the turn it creates reaches
			// CurrentTurn through the subscription above.
			if (GameService.CurrentTurn == null)
			{
				GameService.DoNextTurn();
			}
		}

		/// <summary>
		/// Same pattern as GoToSettings: pause first, then pop this page from the router.
		/// </summary>
		private Unit OnCancelExecute(Unit arg1)
		{
			Pause.Execute().Subscribe();
			HostScreen.Router.NavigateBack.Execute().Subscribe();
			return Unit.Default;
		}


		#region Next command

		private ReactiveCommand<Unit, Unit> _next;

		public ReactiveCommand<Unit, Unit> Next
		{
			get => _next;
			set => this.RaiseAndSetIfChanged(ref _next, value);
		}

		#endregion


		#region Start command

		private ReactiveCommand<TimeSpan, TimeSpan> _start;

		public ReactiveCommand<TimeSpan, TimeSpan> Start
		{
			get => _start;
			set => this.RaiseAndSetIfChanged(ref _start, value);
		}

		#endregion


		#region RemainingTime property

		private ObservableAsPropertyHelper<TimeSpan> _remainingTime;

		/// <summary>
		/// Falls back to a zero TimeSpan until activation creates the helper.
		/// </summary>
		public TimeSpan RemainingTime => _remainingTime?.Value ?? default(TimeSpan);

		#endregion


		#region IsTimerRunning property

		private ObservableAsPropertyHelper<bool> _isTimerRunning;

		/// <summary>
		/// Reads false until activation creates the helper.
		/// </summary>
		public bool IsTimerRunning => _isTimerRunning?.Value ?? false;

		#endregion


		#region Pause command

		private ReactiveCommand<Unit, Unit> _pause;

		public ReactiveCommand<Unit, Unit> Pause
		{
			get => _pause;
			set => this.RaiseAndSetIfChanged(ref _pause, value);
		}

		#endregion


		#region Skip command

		private ReactiveCommand<Unit, Unit> _skip;

		public ReactiveCommand<Unit, Unit> Skip
		{
			get => _skip;
			set => this.RaiseAndSetIfChanged(ref _skip, value);
		}

		#endregion


		#region CurrentTurn property

		private ObservableAsPropertyHelper<Turn> _currentTurn;

		#endregion


		#region CurrentLevel property

		private ObservableAsPropertyHelper<int> _currentLevel;

		#endregion


		#region Cancel command

		private ReactiveCommand<Unit, Unit> _cancel;

		public ReactiveCommand<Unit, Unit> Cancel
		{
			get => _cancel;
			set => this.RaiseAndSetIfChanged(ref _cancel, value);
		}

		#endregion


		#region ChangeLevelUp command

		private ReactiveCommand<Unit, Unit> _changeLevelUp;

		public ReactiveCommand<Unit, Unit> ChangeLevelUp
		{
			get => _changeLevelUp;
			set => this.RaiseAndSetIfChanged(ref _changeLevelUp, value);
		}

		#endregion


		#region ChangeLevelDown command

		private ReactiveCommand<Unit, Unit> _changeLevelDown;

		public ReactiveCommand<Unit, Unit> ChangeLevelDown
		{
			get => _changeLevelDown;
			set => this.RaiseAndSetIfChanged(ref _changeLevelDown, value);
		}

		#endregion


		#region GoToSettings command

		private ReactiveCommand<Unit, Unit> _goToSettings;

		public ReactiveCommand<Unit, Unit> GoToSettings
		{
			get => _goToSettings;
			set => this.RaiseAndSetIfChanged(ref _goToSettings, value);
		}

		#endregion
	}
}
