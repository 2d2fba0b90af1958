/*
 * Declares the game service shared by views and view models. It exposes observable collections of
 * participants and turns, the current level and turn, timer state through RemainingTime,
 * IsTimerRunning and TimeIsUp, and ReactiveUI commands to start, pause, skip, advance and change
 * level. Adding and deleting participants return Tasks, while the turn methods return the
 * resulting Turn directly.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using Meltezo.Common;
using ReactiveUI;
using Spicy.App.Models;
using DynamicData;
using DynamicData.Binding;
using Xamarin.Essentials;
using Meltezo.App;

namespace Spicy.App.Services
{
    public interface IGameService
    {
        IObservableCollection<Participant> Participants { get; }
        IObservableCollection<Turn> Turns { get; }

        int CurrentLevel { get; set; }
    
        IObservable<Unit> Initialized { get; set; }

        int ParticipantsCount { get; }
        
        Turn CurrentTurn { get; }

        TimeSpan RemainingTime { get; }
        
        bool IsTimerRunning { get; }
        
        IObservable<Unit> TimeIsUp { get; set; } 
        
        ReactiveCommand<Unit, Unit> Next { get; set; }
        
        /// <summary>
        /// Takes a TimeSpan and emits a TimeSpan, unlike the Unit-based commands.
        /// </summary>
        ReactiveCommand<TimeSpan, TimeSpan> Start { get; set; }
        
        ReactiveCommand<Unit, Unit> Pause { get; set; }
        
        ReactiveCommand<Unit, Unit> Skip { get; set; }
        
        ReactiveCommand<Unit, Unit> ChangeLevelUp { get; set; }
        
        ReactiveCommand<Unit, Unit> ChangeLevelDown { get; set; }

        Task AddParticipant(Participant participant);

        Task DeleteParticipant(Participant participant);

        Task DeleteAllParticipants();

        Participant GetParticipantByName(string name);

        Turn DoNextTurn();

        Turn DoRetryTurn();

        void Reset();

        /// <summary>
        /// Returns a Turn, like DoNextTurn and DoRetryTurn, so a level change also yields the turn
        /// to show.
        /// </summary>
        Turn DoChangeLevel(int delta);

        ValidationResult ValidateParticipants();
        
        #region IReactiveObject

        /// <summary>
        /// Repeats the IReactiveObject and disposal members of a ReactiveObject, so code holding
        /// only this interface can observe property changes, suppress or delay notifications, and
        /// dispose the service.
        /// </summary>
        IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changing { get; }
        IObservable<IReactivePropertyChangedEventArgs<IReactiveObject>> Changed { get; }
        IObservable<Exception> ThrownExceptions { get; }
        event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        event PropertyChangedEventHandler PropertyChanged;
        void Dispose();
        IDisposable SuppressChangeNotifications();
        bool AreChangeNotificationsEnabled();
        IDisposable DelayChangeNotifications();
        
        #endregion
    }
}
