/*
 * Backs the player list screen by exposing the game service's participant collection and building
 * commands to add players, remove one or all of them, start a fresh game or continue the current
 * one. Commands and subscriptions are rebuilt on each activation, and their can-execute streams
 * follow the service's and the view model's state. A single validation rule checks the list
 * through the game service. Deleting players and receiving the service's Initialized signal both
 * re-run validation.
 */
using Meltezo.App.Interactions;
using Meltezo.App.Services;
using Meltezo.App.ViewModels;
using DynamicData;
using DynamicData.Binding;
using MvvmValidation;
using ReactiveUI;
using Spicy.App.Models;
using Spicy.App.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Spicy.App.ViewModels
{
    public class ParticipantsViewModel : BaseValidatableViewModel
    {
        protected readonly IGameService GameService;
        /// <summary>
        /// When set, the first Initialized signal that finds an empty list opens the add screen
        /// once; the flag is then cleared so later signals don't redirect again.
        /// </summary>
        private bool _redirectToAddIfEmpty;
        private IObservableCollection<Participant> _participants;
        private ReactiveCommand<Unit, Unit> _add;
        private ReactiveCommand<Unit, Unit> _cancel;
        private ReactiveCommand<Unit, Unit> _start;
        private ReactiveCommand<Unit, Unit> _delete;
        private ReactiveCommand<Participant, Unit> _deleteInList;
        private ReactiveCommand<Unit, Unit> _deleteAll;
        private Participant _selectedParticipant;
        private ReactiveCommand<Unit, Unit> _continue;

        public override string UrlPathSegment => "Players";

        public ParticipantsViewModel(
            bool redirectToAddIfEmpty = false,
            IGameService gameService = null)
        {
            _redirectToAddIfEmpty = redirectToAddIfEmpty;
            // An injected service takes precedence; otherwise the instance registered with the
            // Splat locator is used.
            GameService = gameService ?? Locator.Current.GetService<IGameService>();

            this.WhenActivated(WhenActivatedExecute);
        }

        /// <summary>
        /// Runs on every activation, so the commands are recreated each time; their property
        /// setters raise change notifications so bound views pick up the new instances.
        /// </summary>
        private void WhenActivatedExecute(CompositeDisposable disposable)
        {
            Participants = GameService.Participants;

            // The navigation result is mapped to Unit so Add has the same shape as the other
            // parameterless commands.
            Add = ReactiveCommand
                .CreateFromObservable<Unit, Unit>(_ => HostScreen.Router.Navigate.Execute(new AddParticipantViewModel())
                    .Select(model => Unit.Default));

            // Delete is enabled only while a participant is selected.
            IObservable<bool> isParticipantSelected = this
                .WhenAny(x => x.SelectedParticipant, model => model.Sender.SelectedParticipant != null);
            Delete = ReactiveCommand
                .CreateFromTask<Unit, Unit>(OnDeleteExecute, isParticipantSelected);

            // DeleteAll follows the service's count, e.g. a count of 0 gives false and a count of
            // 3 gives true.
            IObservable<bool> canDeleteAll = GameService
                .WhenAnyValue(x => x.ParticipantsCount)
                .Select(x => GameService.ParticipantsCount > 0);
            DeleteAll = ReactiveCommand
                .CreateFromTask<Unit, Unit>(OnDeleteAllExecute, canDeleteAll);

            // Each collection change or ShowValidationErrors change yields true only when
            // ShowValidationErrors is set and Validate passes; StartWith seeds true,
            // DistinctUntilChanged drops repeats, and values are delivered on the main thread
            // scheduler.
            IObservable<bool> canContinue = Participants
                .ObserveCollectionChanges()
                .Select(x => ShowValidationErrors && Validate())
                .Merge(this
                    .WhenAnyValue(x => x.ShowValidationErrors)
                    .Select(x => ShowValidationErrors && Validate()))
                .StartWith(true)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler);

            Cancel = ReactiveCommand
                .Create<Unit, Unit>(OnCancelExecute);
            Start = ReactiveCommand
                .Create<Unit, Unit>(OnStartExecute, canContinue);
            // Continue is enabled only while the service's CurrentTurn is non-null.
            IObservable<bool> isGameStarted = GameService
                .WhenAnyValue(x => x.CurrentTurn)
                .Select(turn => turn != null);
            Continue = ReactiveCommand
                .Create<Unit, Unit>(OnContinueExecute, isGameStarted);

            // Has no can-execute condition; the participant comes from the list row, and the
            // handler ignores null.
            DeleteInList = ReactiveCommand
                .CreateFromTask<Participant, Unit>(OnDeleteInListExecute);

            // The subscription lasts until deactivation through the activation disposable, and
            // errors are routed to OnError.
            GameService
                .Initialized
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    if (_redirectToAddIfEmpty && !Participants.Any())
                    {
                        _redirectToAddIfEmpty = false;
                        // Execute returns a cold observable, so the Subscribe call is what
                        // actually triggers the navigation.
                        Add.Execute().Subscribe();
                    }

                    // Validation is only started here when there are players, so an empty list is
                    // not validated at this point.
                    if (Participants.Count > 0)
                    {
                        StartValidating();
                    }
                }, OnError)
                .DisposeWith(disposable);
        }

        private void OnError(Exception e) => ErrorMessage = e.Message;

        private async Task<Unit> OnDeleteAllExecute(Unit arg)
        {
            await GameService.DeleteAllParticipants();

            // Clearing the selection also disables Delete through isParticipantSelected.
            SelectedParticipant = null;

            StartValidating();

            return Unit.Default;
        }

        private Unit OnContinueExecute(Unit arg)
        {
            HostScreen.Router.Navigate.Execute(new GameViewModel()).Subscribe();
            return Unit.Default;
        }

        private Unit OnStartExecute(Unit arg)
        {
            // If validation fails, the user stays on this screen and the game is not reset.
            if (!StartValidating())
            {
                return Unit.Default;
            }

            // Reset runs before navigating; Continue navigates to the same view model but skips
            // the Reset.
            GameService.Reset();
            HostScreen.Router.Navigate.Execute(new GameViewModel()).Subscribe();
            return Unit.Default;
        }

        private Unit OnCancelExecute(Unit arg1)
        {
            HostScreen.Router.NavigateBack.Execute().Subscribe();
            return Unit.Default;
        }

        private async Task<Unit> OnDeleteExecute(Unit arg)
        {
            // Checked again because the selection can change between the can-execute evaluation
            // and execution.
            if (SelectedParticipant != null)
            {
                await GameService.DeleteParticipant(SelectedParticipant);

                SelectedParticipant = null;

                StartValidating();
            }

            return Unit.Default;
        }

        private async Task<Unit> OnDeleteInListExecute(Participant participant)
        {
            if (participant != null)
            {
                // The handler registered for the Confirm interaction supplies the answer; false
                // leaves the list untouched.
                bool result = await Interactions.Confirm.Handle($"Are you sure you want to remove the player {participant.Name}?");
                if (result)
                {
                    await GameService.DeleteParticipant(participant);

                    // The selection is cleared even when a different row from the deleted one was
                    // selected.
                    SelectedParticipant = null;

                    StartValidating();
                }
            }

            return Unit.Default;
        }

        public IObservableCollection<Participant> Participants
        {
            get => _participants;
            set => this.RaiseAndSetIfChanged(ref _participants, value);
        }

        public ReactiveCommand<Unit, Unit> Add
        {
            get => _add;
            set => this.RaiseAndSetIfChanged(ref _add, value);
        }

        public ReactiveCommand<Unit, Unit> Cancel
        {
            get => _cancel;
            set => this.RaiseAndSetIfChanged(ref _cancel, value);
        }

        public ReactiveCommand<Unit, Unit> Start
        {
            get => _start;
            set => this.RaiseAndSetIfChanged(ref _start, value);
        }

        public ReactiveCommand<Unit, Unit> Delete
        {
            get => _delete;
            set => this.RaiseAndSetIfChanged(ref _delete, value);
        }

        public ReactiveCommand<Participant, Unit> DeleteInList
        {
            get => _deleteInList;
            set => this.RaiseAndSetIfChanged(ref _deleteInList, value);
        }

        public ReactiveCommand<Unit, Unit> DeleteAll
        {
            get => _deleteAll;
            set => this.RaiseAndSetIfChanged(ref _deleteAll, value);
        }

        public Participant SelectedParticipant
        {
            get => _selectedParticipant;
            set => this.RaiseAndSetIfChanged(ref _selectedParticipant, value);
        }

        public ReactiveCommand<Unit, Unit> Continue
        {
            get => _continue;
            set => this.RaiseAndSetIfChanged(ref _continue, value);
        }

        protected override void HandleNotificationForThisVM(IDictionary<string, string> pushData)
        {
        }

        protected override void InitializeValidationRules()
        {
            base.InitializeValidationRules();

            // Registered under the Participants property name, this rule delegates to the
            // service's ValidateParticipants and folds all of its errors into one invalid result.
            Validator.AddRule(nameof(Participants), () =>
            {
                var result = GameService.ValidateParticipants();

                return result.IsValid
                    ? RuleResult.Valid()
                    : RuleResult.Invalid(result.AllErrors());
            });
        }

        /// <summary>
        /// A null ErrorText becomes an empty string.
        /// </summary>
        protected override string ErrorString(MvvmValidation.ValidationError validationError) =>
            validationError.ErrorText ?? string.Empty;
    }
}
