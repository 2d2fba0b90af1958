/*
 * Edits one persisted preference, whether a sound plays on time-out. The value is loaded from
 * Xamarin.Essentials Preferences on each activation and written back when Save runs, after which
 * the screen navigates back.
 */
using Meltezo.App.ViewModels;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace Spicy.App.ViewModels
{
    public class SettingsViewModel : BaseTrackedViewModel
    {
        private bool _playTimeOutSound;
        private ReactiveCommand<Unit, Unit> _save;

        public override string UrlPathSegment => "Settings";

        public bool PlayTimeOutSound
        {
            get => _playTimeOutSound;
            set => this.RaiseAndSetIfChanged(ref _playTimeOutSound, value);
        }

        public SettingsViewModel()
        {
            this.WhenActivated(WhenActivatedExecute);
        }

        private void WhenActivatedExecute(CompositeDisposable disposable)
        {
            // Defaults to true when no value has been stored yet.
            PlayTimeOutSound = Preferences.Get("PlayTimeOutSound", true);

            Save = ReactiveCommand.Create<Unit, Unit>(OnSaveExecute);
        }

        public ReactiveCommand<Unit, Unit> Save
        {
            get => _save;
            set => this.RaiseAndSetIfChanged(ref _save, value);
        }

        private Unit OnSaveExecute(Unit arg1)
        {
            // The value is stored before navigating back; leaving any other way discards the edit,
            // because the next activation reloads the stored value.
            Preferences.Set("PlayTimeOutSound", PlayTimeOutSound);

            HostScreen.Router.NavigateBack.Execute().Subscribe();

            return Unit.Default;
        }
    }
}
