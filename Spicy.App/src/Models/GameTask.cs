/*
 * A game task that can be serialised with Newtonsoft.Json and mapped by SQLite, recording its
 * pack, its level, and which genders may do it or have it done to them. The four gender flags
 * raise ReactiveUI change notifications. The constructor turns each pair of flags into a derived
 * Gender array through Utils.GendersFromBools, and disposes those pipelines with the base class's
 * CompositeDisposable.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Meltezo.App;
using Newtonsoft.Json;
using ReactiveUI;
using SQLite;

namespace Spicy.App.Models
{
    public class GameTask : DisposableReactiveObject
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; } = Guid.NewGuid();

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Pack")]
        public string Pack { get; set; }

        /// <summary>
        /// Unlike the gender flags, Description, Pack and Level are plain auto-properties and raise
        /// no change notifications.
        /// </summary>
        [JsonProperty("Level")]
        public int Level { get; set; }

        [JsonProperty("CanBeDoneByMen")]
        public bool CanBeDoneByMen { get => _canBeDoneByMen; set => this.RaiseAndSetIfChanged(ref _canBeDoneByMen, value); }
        
        [JsonProperty("CanBeDoneByWomen")]
        public bool CanBeDoneByWomen { get => _canBeDoneByWomen; set => this.RaiseAndSetIfChanged(ref _canBeDoneByWomen, value); }
        
        [JsonProperty("CanBeDoneToMen")]
        public bool CanBeDoneToMen { get => _canBeDoneToMen; set => this.RaiseAndSetIfChanged(ref _canBeDoneToMen, value); }
        
        [JsonProperty("CanBeDoneToWomen")]
        public bool CanBeDoneToWomen { get => _canBeDoneToWomen; set => this.RaiseAndSetIfChanged(ref _canBeDoneToWomen, value); }

        private bool _canBeDoneByMen;
        private bool _canBeDoneByWomen;
        private bool _canBeDoneToMen;
        private bool _canBeDoneToWomen;

        private readonly ReactiveUI.ObservableAsPropertyHelper<Gender[]> _canBeDoneBy;
        private readonly ReactiveUI.ObservableAsPropertyHelper<Gender[]> _canBeDoneTo;

        /// <summary>
        /// Ignore and JsonIgnore keep this derived value out of the table and the JSON. It returns
        /// an empty array when the helper or its value is null.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public Gender[] CanBeDoneBy => _canBeDoneBy?.Value ?? new Gender[] { };

        [Ignore]
        [JsonIgnore]
        public Gender[] CanBeDoneTo => _canBeDoneTo?.Value ?? new Gender[] { };

        public GameTask()
        {
            // WhenAnyValue emits the current pair and every later change, in the men, women order
            // that GendersFromBools expects. For example, ByMen true and ByWomen false gives
            // [Male]. ToProperty raises the CanBeDoneBy change notification.
            _canBeDoneBy = this.WhenAnyValue(x => x.CanBeDoneByMen, x => x.CanBeDoneByWomen, Utils.GendersFromBools).ToProperty(this, x => x.CanBeDoneBy).DisposeWith(CompositeDisposable);
            _canBeDoneTo = this.WhenAnyValue(x => x.CanBeDoneToMen, x => x.CanBeDoneToWomen, Utils.GendersFromBools).ToProperty(this, x => x.CanBeDoneTo).DisposeWith(CompositeDisposable);
        }
    }
}
