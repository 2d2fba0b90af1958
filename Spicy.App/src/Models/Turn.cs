/*
 * One turn of the game: its position, task, who does it, to whom, its duration and its status.
 * Only Status raises change notifications; the other properties are plain.
 */
using System;
using ReactiveUI;

namespace Spicy.App.Models
{
    public class Turn : ReactiveObject
    {
        public int Position { get; set; }

        public Participant DoneBy { get; set; }

        public GameTask Task { get; set; }

        public Participant DoneTo { get; set; }

        public TimeSpan Duration { get; set; }

        public TurnStatus Status { get => _status; set => this.RaiseAndSetIfChanged(ref _status, value); }

        private TurnStatus _status;
    }
}
