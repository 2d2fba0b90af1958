/*
 * Implements IGameService with members that hold no state and do no work: each method returns null
 * or false or does nothing. Get-only properties keep their defaults. Settable observables and
 * commands stay null until a caller assigns them. No call order matters, since no member depends
 * on another.
 */
using Meltezo.Common;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using ReactiveUI;
using SQLite;
using Splat;
using Spicy.App.Models;
using Spicy.App.Services;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Spicy.App.DesignTime
{
    public class DesignGameService : IGameService
    {
        public IObservableCollection<Participant> Participants { get; }

        public IObservableCollection<Turn> Turns { get; }

        public int CurrentLevel { get; set; }

        public IObservable<Unit> Initialized { get; set; }

        /// <summary>
        /// These get-only properties have no initializer, so they always read as 0, TimeSpan.Zero
        /// and false.
        /// </summary>
        public int ParticipantsCount { get; }


        /// <summary>
        /// Builds a new Turn on every read, so two reads never return the same instance and edits
        /// to one are not seen on the next read.
        /// </summary>
        public Turn CurrentTurn => new Turn();

        public TimeSpan RemainingTime { get; }

        public bool IsTimerRunning { get; }

        public IObservable<Unit> TimeIsUp { get; set; }

        /// <summary>
        /// Nothing in this class assigns the commands, so each stays null unless code outside sets
        /// it.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Next { get; set; }

        public ReactiveCommand<TimeSpan, TimeSpan> Start { get; set; }

        public ReactiveCommand<Unit, Unit> Pause { get; set; }

        public ReactiveCommand<Unit, Unit> Skip { get; set; }

        public ReactiveCommand<Unit, Unit> ChangeLevelUp { get; set; }

        public ReactiveCommand<Unit, Unit> ChangeLevelDown { get; set; }

        public IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changing { get; }

        public IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changed { get; }

        public IObservable<Exception> ThrownExceptions { get; }

        public Task AddParticipant(Participant participant)
        {
            return null;
        }

        public Task DeleteParticipant(Participant participant)
        {
            return null;
        }

        public Task DeleteAllParticipants()
        {
            return null;
        }

        public Participant GetParticipantByName(string name)
        {
            return null;
        }

        public Turn DoNextTurn()
        {
            return null;
        }

        public Turn DoRetryTurn()
        {
            return null;
        }

        public void Reset()
        {
        }

        public Turn DoChangeLevel(int delta)
        {
            return null;
        }

        public ValidationResult ValidateParticipants()
        {
            return null;
        }

        public void Dispose()
        {
        }

        public IDisposable SuppressChangeNotifications()
        {
            return null;
        }

        public bool AreChangeNotificationsEnabled()
        {
            // Always false: SuppressChangeNotifications and DelayChangeNotifications return null
            // and record nothing that could change this answer.
            return false;
        }

        public IDisposable DelayChangeNotifications()
        {
            return null;
        }

        /// <summary>
        /// Neither event is raised anywhere in this class, so subscribers never receive a
        /// notification.
        /// </summary>
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
