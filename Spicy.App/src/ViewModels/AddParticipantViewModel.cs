/*
 * Backs a form for entering one participant (a name, a gender picked from two switch options, and
 * which genders they play with) and hands the result to the game service. The constructor resets
 * the form to defaults. The commands, the participant count binding and the participants
 * collection are only created once the view is activated, so they are null before then. Both save
 * commands validate through the base class and build a participant with a fresh Guid. Save then
 * navigates back, SaveAndAdd clears the form for another entry, and Cancel navigates back without
 * adding anything.
 */
using Meltezo.App.Models;
using Meltezo.App.Services;
using Meltezo.Common.Services;
using MvvmValidation;
using ReactiveUI;
using Spicy.App.Models;
using Spicy.App.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Linq;
using Meltezo.App.ViewModels;
using DynamicData.Binding;

namespace Spicy.App.ViewModels
{
    public class AddParticipantViewModel : BaseValidatableViewModel
    {
        /// <summary>
        /// Taken from the constructor argument or, when that is null, resolved from Splat's
        /// locator. It supplies the count, the participant list and duplicate-name lookups, and
        /// receives new participants.
        /// </summary>
        protected readonly IGameService GameService;

        #region properties

        public List<SwitchItem<Gender>> GenderOptions { get; } = new List<SwitchItem<Gender>>
        {
            new SwitchItem<Gender>
            {
                Text = "Woman",
                Value = Models.Gender.Female
            },
            new SwitchItem<Gender>
            {
                Text = "Man",
                Value = Models.Gender.Male
            }
        };

        private string _name;
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        private SwitchItem<Gender> _gender;
        public SwitchItem<Gender> Gender
        {
            get => _gender;
            set => this.RaiseAndSetIfChanged(ref _gender, value);
        }

        private bool _playsWithMen;
        public bool PlaysWithMen
        {
            get => _playsWithMen;
            set => this.RaiseAndSetIfChanged(ref _playsWithMen, value);
        }

        /// <summary>
        /// Starts true so a fresh form passes the gender rule; Reset restores the same value.
        /// </summary>
        private bool _playsWithWomen = true;
        public bool PlaysWithWomen
        {
            get => _playsWithWomen;
            set => this.RaiseAndSetIfChanged(ref _playsWithWomen, value);
        }

        private ReactiveCommand<Unit, Unit> _save;
        public ReactiveCommand<Unit, Unit> Save
        {
            get => _save;
            set => this.RaiseAndSetIfChanged(ref _save, value);
        }

        private ReactiveCommand<Unit, Unit> _saveAndAdd;
        public ReactiveCommand<Unit, Unit> SaveAndAdd
        {
            get => _saveAndAdd;
            set => this.RaiseAndSetIfChanged(ref _saveAndAdd, value);
        }

        private ReactiveCommand<Unit, Unit> _cancel;
        public ReactiveCommand<Unit, Unit> Cancel
        {
            get => _cancel;
            set => this.RaiseAndSetIfChanged(ref _cancel, value);
        }

        /// <summary>
        /// Copies the form fields into a new Participant with a new Guid. Gender must not be null
        /// here, which Reset guarantees by selecting GenderOptions[0].
        /// </summary>
        private Participant BuildParticipant()
        {
            return new Participant
            {
                Name = Name,
                Gender = Gender.Value,
                Id = Guid.NewGuid(),
                PlaysWithWomen = PlaysWithWomen,
                PlaysWithMen = PlaysWithMen
            };
        }

        private ObservableAsPropertyHelper<int> _participantsCount;
        /// <summary>
        /// Reads 0 until activation creates the helper, because the field stays null before then.
        /// </summary>
        public int ParticipantsCount => _participantsCount?.Value ?? 0;

        private IObservableCollection<Participant> _participants;
        public IObservableCollection<Participant> Participants
        {
            get => _participants;
            set => this.RaiseAndSetIfChanged(ref _participants, value);
        }
        #endregion

        #region overrides from base class
        public override string UrlPathSegment => "Add player";
        #endregion

        /// <summary>
        /// Reset runs before WhenActivated is registered, so the defaults (empty name, Woman, plays
        /// with women only) are in place before any binding or validation stream observes them.
        /// </summary>
        public AddParticipantViewModel(IGameService gameService = null) : base()
        {
            GameService = gameService ?? Locator.Current.GetService<IGameService>();

            Reset();

            this.WhenActivated(WhenActivatedExecute);
        }

        private void WhenActivatedExecute(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            this.WhenAnyValue(model => model.GameService.ParticipantsCount)
                .ToProperty(this, x => x.ParticipantsCount, out _participantsCount)
                .DisposeWith(disposable);

            // While ShowValidationErrors is false the stream yields true without running any
            // rules, so the save commands are enabled on a fresh form. Once it is true, every
            // change to the name or either play flag reruns Validate(). StartWith(true) gives the
            // commands an enabled state immediately, and DistinctUntilChanged suppresses repeated
            // identical results. Gender changes are not watched.
            var isValid = this.WhenAnyValue(x => x.Name, x => x.PlaysWithWomen, x => x.PlaysWithMen, x => x.ShowValidationErrors,
                    (name, playW, playM, show) =>
                    {
                        if (!show)
                        {
                            return true;
                        }

                        //note that if the VM is complex, this can have some performance impact
                        return Validate();

                    }).StartWith(true).DistinctUntilChanged();

            Save = ReactiveCommand.CreateFromTask<Unit, Unit>(OnSaveExecute, isValid);

            SaveAndAdd = ReactiveCommand.CreateFromTask<Unit, Unit>(OnSaveAndAddExecute, isValid);

            Cancel = ReactiveCommand.Create<Unit, Unit>(OnCancelExecute);

            Participants = GameService.Participants;
        }

        /// <summary>
        /// Executes the router's NavigateBack and subscribes without waiting; nothing is added to
        /// the game.
        /// </summary>
        private Unit OnCancelExecute(Unit arg1)
        {
            //Go back without saving
            HostScreen.Router.NavigateBack.Execute().Subscribe();

            return Unit.Default;
        }

        /// <summary>
        /// When validation fails the entered values are kept, and only a successful add clears them
        /// through Reset, which also turns ShowValidationErrors back off.
        /// </summary>
        private async Task<Unit> OnSaveAndAddExecute(Unit arg1)
        {
            if (!await DoAddParticipant())
            {
                return Unit.Default;
            }
            
            Reset();

            return Unit.Default;
        }

        private void Reset()
        {
            ShowValidationErrors = false;
            Name = string.Empty;
            Gender = GenderOptions[0];
            PlaysWithWomen = true;
            PlaysWithMen = false;
        }

        private async Task<Unit> OnSaveExecute(Unit arg1)
        {
            if (!await DoAddParticipant())
            {
                return Unit.Default;
            }
            //Go back
            HostScreen.Router.NavigateBack.Execute().Subscribe();

            return Unit.Default;
        }

        private async Task<bool> DoAddParticipant()
        {
            // A false result from the base class's StartValidating stops here, before a
            // participant is built or the service is called.
            if (!StartValidating())
            {
                return false;
            }

            var participant = BuildParticipant();

            await GameService.AddParticipant(participant).ConfigureAwait(continueOnCapturedContext: false);
            return true;
        }

        protected override void InitializeValidationRules()
        {
            base.InitializeValidationRules();

            // Any non-null match from GetParticipantByName makes the name invalid. For example,
            // adding a second "Anna" fails while one "Anna" is already registered.
            Validator.AddRequiredRule(() => Name, "Name is required.");
            Validator.AddRule(nameof(Name), () => GameService.GetParticipantByName(Name) != null ?
                                                     RuleResult.Invalid("There is already a participant with this name registered.") :
                                                     RuleResult.Valid());
            // Attached to both flags, so either checkbox shows the error. It is invalid only when
            // both are false.
            Validator.AddRule(nameof(PlaysWithMen), nameof(PlaysWithWomen), () => PlaysWithWomen || PlaysWithMen ? RuleResult.Valid() :
                                                                                                                    RuleResult.Invalid("Must play with at least one gender to be in the game."));
        }

        /// <summary>
        /// Empty override: this view model ignores push notification data.
        /// </summary>
        protected override void HandleNotificationForThisVM(IDictionary<string, string> pushData)
        {
        }
    }
}
