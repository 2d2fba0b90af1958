/*
 * Runs a turn-based party game. Participants and tasks are loaded from a SQLite database, and
 * tasks are seeded from a bundled Tasks.json. Each turn pairs a performer with a mutually
 * compatible partner and a random task at the current level. Participants and turns live in
 * DynamicData source lists mirrored into bindable collections, and CurrentTurn is the last turn
 * added. The Start command runs a 100 ms countdown of that turn's duration into RemainingTime
 * while writing the turn's status, and the other commands are enabled from IsTimerRunning,
 * CurrentTurn and CurrentLevel. Until Initialized has been subscribed and completed, the
 * participant and task lists stay empty, so no turn can be created.
 */
using Meltezo.App.Services;
using Meltezo.Common;
using Meltezo.Common.Extensions;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ReactiveUI;
using Spicy.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Splat;
using Meltezo.App;

namespace Spicy.App.Services
{
    /// <inheritdoc cref="IGameService"/>
    /// <summary>
    /// Provides a game service to manage the game play.
    /// </summary>
    public class GameService : DisposableReactiveObject, IGameService
    {
        #region Constants

        /// <summary>
        /// Levels run from MinLevel to MaxLevel inclusive, so there are three levels: 0, 1 and 2.
        /// </summary>
        private const int MaxLevel = 2;
        private const int MinLevel = 0;
        /// <summary>
        /// Multiplied by the participant count to get how many turns are played before the level
        /// rises automatically; with 3 participants that is 6 turns.
        /// </summary>
        private const int ChangeLevelFactor = 2;

        #endregion

        #region Private fields

        /// <summary>
        /// Both repositories share this one database connection.
        /// </summary>
        private readonly SQLiteAsyncDatabase _database;
        private readonly SQLiteRepository<Participant> _participantsRepository;
        private readonly SQLiteRepository<GameTask> _tasksRepository;

        private int _currentLevel;
        /// <summary>
        /// Set only after both loads finish, so a failed load is attempted again on the next
        /// subscription to Initialized.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Counts turns added since the level last changed; CreateNextTurn compares it against the
        /// auto-raise threshold.
        /// </summary>
        private int _turnsAtCurrentLevel;
        /// <summary>
        /// Holds a cold observable, so every subscriber runs Initialize again; _isInitialized turns
        /// repeat runs into no-ops.
        /// </summary>
        private IObservable<Unit> _initialized;

        private ObservableAsPropertyHelper<int> _participantsCount;
        private ObservableAsPropertyHelper<Turn> _currentTurn;

        private ObservableAsPropertyHelper<TimeSpan> _remainingTime;
        private ObservableAsPropertyHelper<bool> _isTimerRunning;
        private IObservable<Unit> _timeIsUp;

        private ReactiveCommand<Unit, Unit> _next;
        private ReactiveCommand<TimeSpan, TimeSpan> _start;
        private ReactiveCommand<Unit, Unit> _pause;
        private ReactiveCommand<Unit, Unit> _skip;

        private ReactiveCommand<Unit, Unit> _changeLevelUp;
        private ReactiveCommand<Unit, Unit> _changeLevelDown;

        #endregion

        // Current game level
        public int CurrentLevel
        {
            get => _currentLevel;
            // Changing the level fires the constructor subscription that zeroes
            // _turnsAtCurrentLevel.
            set => this.RaiseAndSetIfChanged(ref _currentLevel, value);
        }

        #region Observable source lists 

        /// <summary>
        /// Master participant list; Participants is its read-only bound mirror and is the one used
        /// for rotation and matching.
        /// </summary>
        private readonly SourceList<Participant> _participants = new SourceList<Participant>();

        public IObservableCollection<Participant> Participants { get; private set; } =
            new ObservableCollectionExtended<Participant>();

        // Currently available game tasks
        private readonly List<GameTask> _availableTasks = new List<GameTask>();

        /// <summary>
        /// Turn history in play order; the last item is treated as the current turn.
        /// </summary>
        private readonly SourceList<Turn> _turns = new SourceList<Turn>();

        // One generator for every draw, so draws made close together are independent.
        private readonly Random _random = new Random();

        public IObservableCollection<Turn> Turns { get; private set; } = new ObservableCollectionExtended<Turn>();

        #endregion

        #region Constructor

        public GameService(SQLiteAsyncDatabase database = null)
        {
            // An injected database is used as given; otherwise one is resolved from the Splat
            // service locator.
            _database = database ?? Locator.Current.GetService<SQLiteAsyncDatabase>();
            _participantsRepository = new SQLiteRepository<Participant>(_database);
            _tasksRepository = new SQLiteRepository<GameTask>(_database);

            // Track number of participants
            _participantsCount =
                _participants.Connect()
                    .Select(_ => _participants.Count)
                    .ToProperty(this, x => x.ParticipantsCount)
                    .DisposeWith(CompositeDisposable);

            // Keeps Participants in step with _participants; the binding is disposed together with
            // the service.
            _participants.Connect().Bind(Participants).Subscribe().DisposeWith(CompositeDisposable);

            // Track turns
            _currentTurn =
                _turns.Connect()
                      .Select(_ => _turns.Items.LastOrDefault())
                      .ToProperty(this, x => x.CurrentTurn)
                      .DisposeWith(CompositeDisposable);

            // Every change to _turns is replayed into Turns, and the Add notifications from this
            // binding drive _turnsAtCurrentLevel.
            _turns.Connect().Bind(Turns).Subscribe().DisposeWith(CompositeDisposable);

            // Initialize Start command
            var canStart =
                this.WhenAnyValue(x => x.IsTimerRunning, x => x.CurrentTurn,
                    (running, turn) => turn != null && !running && (turn.Status == TurnStatus.Pending || turn.Status == TurnStatus.Paused)).StartWith(true);
            // canStart reads IsTimerRunning before _isTimerRunning exists, which is why that
            // property falls back to false. RemainingTime first takes the new turn's full Duration
            // and is then overwritten by each value Start emits. Next is enabled only while Start
            // is not executing. TimeIsUp fires only when the timer stops with the turn Done, so a
            // stop caused by Pause (status Paused) is ignored.
            Start = ReactiveCommand.CreateFromObservable<TimeSpan, TimeSpan>(OnStartExecute, canStart);

            // Track remaining time
            _remainingTime = this.WhenAnyValue(x => x.CurrentTurn)
                .Where(x => x != null)
                .Select(x => x.Duration)
                .Merge(Start)
                .ToProperty(this, x => x.RemainingTime)
                .DisposeWith(CompositeDisposable);

            // Initialize Next command 
            Next = ReactiveCommand.Create<Unit, Unit>(OnNextExecute,
                Start.IsExecuting.Select(x => !x));

            // Track if timer is running
            _isTimerRunning = Start.IsExecuting.ToProperty(this, x => x.IsTimerRunning);

            // Set TimeIsUp to emit a value when the timer stops; the current value a new subscriber gets is skipped.
            TimeIsUp = this.WhenAnyValue(x => x.IsTimerRunning).Skip(1)
                .Where(x => !x && (CurrentTurn?.Status ?? TurnStatus.Pending) == TurnStatus.Done)
                .Select(_ => Unit.Default);

            // Initialize Pause command
            Pause = ReactiveCommand.Create(() =>
            {
                // Pause can only run while Start executes. Executing it also ends the Start
                // observable through TakeUntil(Pause), so IsTimerRunning drops to false.
                if (CurrentTurn != null && CurrentTurn.Status == TurnStatus.Running)
                {
                    CurrentTurn.Status = TurnStatus.Paused;
                }
            }, Start.IsExecuting);

            // Initialize Skip command
            var canSkip =
                this.WhenAnyValue(x => x.IsTimerRunning, x => x.CurrentTurn,
                        (running, turn) => turn != null && !running && turn.Status != TurnStatus.Done)
                    .StartWith(true);
            // Skip is blocked while the timer runs and once a turn is Done, but it is allowed for
            // Pending, Paused or Skipped turns.
            Skip = ReactiveCommand.Create<Unit, Unit>(OnSkipExecute, canSkip);

            // Can Change Level 
            var canChangeLevelUp =
                this.WhenAnyValue(x => x.CurrentLevel, x => x.IsTimerRunning,
                    (level, running) => level < MaxLevel && !running);

            // Level changes are blocked while the timer runs and at the bounds, so DoChangeLevel's
            // clamping matters only for direct calls.
            var canChangeLevelDown =
                this.WhenAnyValue(x => x.CurrentLevel, x => x.IsTimerRunning,
                    (level, running) => level > MinLevel && !running);

            ChangeLevelUp = ReactiveCommand.Create<Unit, Unit>(_ =>
            {
                // Besides raising the level, this replaces the current turn with a retry at the
                // new level.
                DoChangeLevel(1);
                return Unit.Default;
            }, canChangeLevelUp);

            ChangeLevelDown = ReactiveCommand.Create<Unit, Unit>(_ =>
            {
                DoChangeLevel(-1);
                return Unit.Default;
            }, canChangeLevelDown);

            // Reset variable turnsAtCurrentLevel when the level changes 
            this.WhenAnyValue(x => x.CurrentLevel)
                .Subscribe(i => _turnsAtCurrentLevel = 0)
                .DisposeWith(CompositeDisposable);

            // Only Add actions count, so clearing turns through RemoveRange does not increment the
            // counter.
            Turns.ObserveCollectionChanges()
                 .Where(x => x.EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                 .Subscribe(x => _turnsAtCurrentLevel++)
                 .DisposeWith(CompositeDisposable);

            // FromAsync defers the work until something subscribes, so constructing the service
            // does not touch the database.
            Initialized = Observable.FromAsync(Initialize);
        }


        public IObservable<Unit> Initialized
        {
            get => _initialized;
            set => this.RaiseAndSetIfChanged(ref _initialized, value);
        }

        private async Task Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            // Initialize state with the app data persisted in the database.
            await LoadParticipants();
            // Participants are loaded first; tasks have no dependency on them.
            await LoadTasks();
            _isInitialized = true;
        }

        private async Task LoadParticipants()
        {
            // Clearing first means a repeated load replaces the list instead of duplicating
            // entries.
            _participants.Clear();
            _participants.AddRange(await _participantsRepository.Query.ToArrayAsync());
        }

        /// <summary>
        /// On App Version change, reloads the store with the latest Tasks from file (Tasks.json).
        /// If the persisted Task list in the store is empty, reloads it from file.
        /// Always loads the stored tasks into the runtime list.
        /// </summary>
        private async Task LoadTasks()
        {
            // Tasks are re-imported on the first launch ever and on the first launch of a new
            // build or version, so an update replaces older stored tasks.
            var shouldImportTasks = VersionTracking.IsFirstLaunchEver || VersionTracking.IsFirstLaunchForCurrentBuild || VersionTracking.IsFirstLaunchForCurrentVersion;
            if (!shouldImportTasks)
            {
                // An empty task table also triggers an import, covering a store that was wiped or
                // never seeded.
                shouldImportTasks = await _tasksRepository.Query.CountAsync() == 0;
            }

            if (shouldImportTasks)
            {
                // Stored tasks are deleted before importing, so the file's contents fully replace
                // the table.
                await _tasksRepository.DeleteAll();

                var content = string.Empty;
                // Tasks.json is read from the app package, not from the device file system.
                using (var stream = await FileSystem.OpenAppPackageFileAsync("Tasks.json"))
                using (var reader = new System.IO.StreamReader(stream))
                {
                    content = await reader.ReadToEndAsync();
                }

                // If the file is empty, nothing is added and the table is left empty after
                // DeleteAll.
                if (!content.IsNullOrEmpty())
                {
                    // A DefaultContractResolver maps JSON property names to the GameTask members
                    // as they are named.
                    var tasks = JsonConvert.DeserializeObject<GameTask[]>(content, new JsonSerializerSettings
                    {
                        ContractResolver = new DefaultContractResolver()
                    });
                    await _tasksRepository.AddRange(tasks);
                }
            }

            // The in-memory list is always refilled from the database, whether or not an import
            // happened, and all task draws read from it.
            _availableTasks.Clear();
            _availableTasks.AddRange(await _tasksRepository.Query.ToArrayAsync());
        }

        #endregion

        #region Helpers

        private Unit OnSkipExecute(Unit arg)
        {
            // Skip goes through DoRetryTurn, so the same participant keeps the turn and only the
            // partner and task are drawn again.
            DoRetryTurn();
            return Unit.Default;
        }

        private IObservable<TimeSpan> OnStartExecute(TimeSpan timeToRun)
        {
            //Started/resumed at
            var startTime = DateTime.Now;
            // A paused turn resumes from the last emitted RemainingTime, while a Pending turn
            // starts from its full Duration. Elapsed time comes from the wall clock on each tick,
            // so a late tick cannot drift the countdown. For example, with 30 s remaining, a tick
            // at 12.3 s elapsed emits 17.7 s. The tick where elapsed reaches 30 s marks the turn
            // Done, TakeWhile stops, and a final zero is emitted.
            var localTimeToRun = CurrentTurn.Status == TurnStatus.Paused ? RemainingTime : CurrentTurn.Duration;

            // Wait until the specified timeToRun, and stop if cancelled
            // Observable emits every 100 milliseconds, returning the elapsed time.
            // Converts them to remaining time (and only pass them if it has any remaining time)
            // Ends the sequence with a single "empty" time.
            // Subscribe to the pause signal for termination

            return Observable.Interval(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                    .Select(_ => DateTime.Now - startTime)
                    .Do(elapsed => CurrentTurn.Status =
                        elapsed < localTimeToRun ? TurnStatus.Running : TurnStatus.Done)
                    .Select(elapsed => elapsed <= localTimeToRun ? localTimeToRun - elapsed : TimeSpan.Zero)
                    .TakeWhile(remaining => remaining > TimeSpan.Zero)
                    .Concat(Observable.Return(TimeSpan.Zero))
                    .TakeUntil(Pause);
        }

        private Unit OnNextExecute(Unit arg)
        {
            DoNextTurn();
            return Unit.Default;
        }

        #region Participants 

        public async Task AddParticipant(Participant participant)
        {
            // The in-memory list changes before the repository write, so the UI updates even while
            // the insert is pending.
            _participants.Add(participant);
            await _participantsRepository.Add(participant);
            // Changing the player set restarts the game, so the turn rotation and level begin
            // again from the start.
            Reset();
        }
        public async Task DeleteParticipant(Participant participant)
        {
            _participants.Remove(participant);
            await _participantsRepository.Delete(participant);
            Reset();
        }

        public async Task DeleteAllParticipants()
        {
            if (_participants.Count > 0)
            {
                // The guard avoids calling RemoveRange on an empty list.
                _participants.RemoveRange(0, _participants.Count);
            }
            await _participantsRepository.DeleteAll();
            Reset();
        }

        public Participant GetParticipantByName(string name)
        {
            // Matches on the first participant with exactly this name; when names are duplicated,
            // later ones are never returned.
            return _participants.Items.FirstOrDefault(x => x.Name == name);
        }

        // Gets the current number of participants
        public int ParticipantsCount => _participantsCount?.Value ?? 0;

        // Current Turn information
        public Turn CurrentTurn => _currentTurn?.Value;

        // Remaining time for current turn
        public TimeSpan RemainingTime => _remainingTime?.Value ?? TimeSpan.Zero;

        // Observable that emits Unit.Default when the clock has reached 0.
        public IObservable<Unit> TimeIsUp
        {
            get => _timeIsUp;
            set => this.RaiseAndSetIfChanged(ref _timeIsUp, value);
        }

        /// <summary>
        /// Falls back to false while the helper is still null, which is the case when canStart is
        /// first built.
        /// </summary>
        public bool IsTimerRunning => _isTimerRunning?.Value ?? false;

        #endregion

        #region Commands 

        // Moves to the next turn 
        public ReactiveCommand<Unit, Unit> Next
        {
            get => _next;
            set => this.RaiseAndSetIfChanged(ref _next, value);
        }

        // Start the game with the current level 
        public ReactiveCommand<TimeSpan, TimeSpan> Start
        {
            get => _start;
            set => this.RaiseAndSetIfChanged(ref _start, value);
        }

        // Pause the current turn 
        public ReactiveCommand<Unit, Unit> Pause
        {
            get => _pause;
            set => this.RaiseAndSetIfChanged(ref _pause, value);
        }

        // Request a different task from the current participant 
        public ReactiveCommand<Unit, Unit> Skip
        {
            get => _skip;
            set => this.RaiseAndSetIfChanged(ref _skip, value);
        }

        // Increases the current level 
        public ReactiveCommand<Unit, Unit> ChangeLevelUp
        {
            get => _changeLevelUp;
            set => this.RaiseAndSetIfChanged(ref _changeLevelUp, value);
        }

        // Lowers the current level 
        public ReactiveCommand<Unit, Unit> ChangeLevelDown
        {
            get => _changeLevelDown;
            set => this.RaiseAndSetIfChanged(ref _changeLevelDown, value);
        }

        #endregion

        #region Turn creation 

        /// <summary>
        /// Returns null when no participant passes the filters; otherwise it returns one uniformly
        /// chosen matching participant.
        /// </summary>
        private Participant GetRandomParticipant(Participant[] excluded = null, Gender[] onlyGenders = null,
            Gender? canPlayWith = null)
        {
            var participants = GetMatchingParticipants(excluded, onlyGenders, canPlayWith).ToArray();
            var count = participants.Length;
            if (count == 0)
            {
                return null;
            }
            var index = _random.Next(count);
            return participants.Skip(index).First();
        }

        private IEnumerable<Participant> GetMatchingParticipants(Participant[] excluded, Gender[] onlyGenders, Gender? canPlayWith)
        {
            // Null or empty arrays disable their filter. The last condition checks the other
            // direction: the candidate must also accept the performer's gender, so the pairing is
            // mutual.
            return Participants.Where(x => (excluded?.Length ?? 0) == 0 || !excluded.Contains(x)).
                Where(x => (onlyGenders?.Length ?? 0) == 0 || onlyGenders.Contains(x.Gender)).
                Where(x => !canPlayWith.HasValue || x.PlaysWith.Value.Contains(canPlayWith.Value));
        }

        private Participant GetNextParticipant()
        {
            if (!Participants.Any())
            {
                return null;
            }
            if (CurrentTurn == null)
            {
                return Participants.First();
            }
            // If DoneBy is no longer in the list, IndexOf gives -1 and the rotation restarts at
            // index 0. With 4 participants and the current performer at index 3, (3 + 1) % 4 = 0
            // wraps back to the first.
            var currentIndex = Participants.IndexOf(CurrentTurn.DoneBy);
            return Participants[(currentIndex + 1) % Participants.Count];
        }

        private GameTask GetRandomGameTask(Gender canBeDoneBy, Gender canBeDoneTo, int minLevel = MinLevel,
            int maxLevel = MaxLevel, GameTask[] excluded = null)
        {
            // The level is filtered as a range, but CreateNextTurn passes CurrentLevel as both
            // bounds, so a draw is limited to that one level.
            var matches = _availableTasks.Where(x => x.Level >= minLevel && x.Level <= maxLevel && x.CanBeDoneBy.Contains(canBeDoneBy) &&
                                                 x.CanBeDoneTo.Contains(canBeDoneTo) && ((excluded?.Length ?? 0) == 0 || !excluded.Contains(x))).ToArray();

            var count = matches.Length;
            if (count == 0)
            {
                return null;
            }
            var index = _random.Next(count);
            return matches.Skip(index).First();
        }

        private Turn CreateNextTurn(bool retry = false)
        {
            // A retry keeps the current performer; otherwise the rotation moves to the next
            // participant, or to the first when there is no turn yet.
            var doneBy = retry && CurrentTurn != null ? CurrentTurn.DoneBy : GetNextParticipant();
            if (doneBy == null)
            {
                return null;
            }

            // The performer is excluded from their own partner draw; only genders they play with
            // are allowed, and the partner must play with the performer's gender.
            var doneTo = GetRandomParticipant(new[] { doneBy }, doneBy.PlaysWith.Value, doneBy.Gender);
            if (doneTo == null)
            {
                return null;
            }

            // The level rises exactly when the count equals the threshold. With 3 participants the
            // threshold is 6: the seventh turn created at a level raises it, which zeroes the
            // counter, and adding that turn makes the count 1.
            if (CurrentLevel < MaxLevel && _turnsAtCurrentLevel == ParticipantsCount * ChangeLevelFactor)
            {
                CurrentLevel++;
            }

            // The current task is excluded only when a retry draws the same partner again, so a
            // different partner may receive the same task.
            var task = GetRandomGameTask(doneBy.Gender, doneTo.Gender, CurrentLevel, CurrentLevel,
                retry && CurrentTurn != null && CurrentTurn.DoneTo == doneTo ? new[] { CurrentTurn.Task } : null);

            if (task == null)
            {
                return null;
            }

            // Duration is 5 to 50 seconds in steps of 5, because Next(1, 11) yields 1 to 10.
            // Position is the zero-based index the turn will have once it is added.
            return new Turn
            {
                Task = task,
                Duration = TimeSpan.FromSeconds(_random.Next(1, 11) * 5),
                Position = Turns.Count,
                Status = TurnStatus.Pending,
                DoneBy = doneBy,
                DoneTo = doneTo
            };
        }

        // Moves to the next turn 
        public Turn DoNextTurn()
        {
            var turn = CreateNextTurn();
            if (turn == null)
            {
                // When no turn can be built, the list is left unchanged and CurrentTurn stays as
                // it was.
                return null;
            }
            _turns.Add(turn);

            return turn;
        }

        // Skips the current turn and creates a new one for the same participant
        public Turn DoRetryTurn()
        {
            if (CurrentTurn != null)
            {
                // The current turn is marked Skipped even when no replacement can be created, in
                // which case it stays current as Skipped.
                CurrentTurn.Status = TurnStatus.Skipped;
            }
            var turn = CreateNextTurn(true);
            if (turn == null)
            {
                return null;
            }

            _turns.Add(turn);
            return turn;
        }

        // Reset the game to the default state
        public void Reset()
        {
            // Removing all turns makes CurrentTurn null, so the next turn starts the rotation from
            // the first participant.
            if (_turns.Count > 0)
            {
                _turns.RemoveRange(0, _turns.Count);
            }
            CurrentLevel = MinLevel;
            // Zeroed here explicitly because setting CurrentLevel to a value it already holds
            // raises no change, so the level subscription would not reset the counter.
            _turnsAtCurrentLevel = 0;
        }

        public Turn DoChangeLevel(int delta)
        {
            var newLevel = CurrentLevel + delta;
            newLevel = Math.Max(MinLevel, newLevel);
            // Clamps the result to the level range; for example, level 2 plus 1 gives 3, which is
            // clamped back to 2.
            newLevel = Math.Min(MaxLevel, newLevel);
            CurrentLevel = newLevel;
            // Every level change, even a clamped one that leaves the level as it is, replaces the
            // current turn with a retry for the same performer.
            return DoRetryTurn();
        }

        #endregion

        #region Validation


        // Checks if the participants list is valid for starting the game
        public ValidationResult ValidateParticipants()
        {
            var result = new ValidationResult();
            // With fewer than two participants, only this one error is reported and the
            // per-participant partner check is skipped.
            if (_participants.Count < 2)
            {
                result.AddError(nameof(Participants), "Not enough participants. Must have at least 2 to play the game.");
                return result;
            }

            foreach (var participant in Participants)
            {
                // Uses the same mutual gender filter as turn creation, so an error here means that
                // participant could never be given a partner.
                var matching = GetMatchingParticipants(new[] { participant }, participant.PlaysWith.Value, participant.Gender);
                if (!matching.Any())
                {
                    result.AddError(participant.Name, "Has no potential matching partners.");
                }
            }
            return result;
        }

        #endregion

        #endregion

        #region IGameService Members

        /// <summary>
        /// Explicit interface members that forward to the notification methods the service gets
        /// from its base class.
        /// </summary>
        bool IGameService.AreChangeNotificationsEnabled() => AreChangeNotificationsEnabled();

        IDisposable IGameService.DelayChangeNotifications() => DelayChangeNotifications();

        #endregion
    }
}
