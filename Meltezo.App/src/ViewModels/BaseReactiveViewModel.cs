/*
 * Abstract routable, activatable view model base that holds the host screen, a loading flag, and
 * bindable error and info messages.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;

namespace Meltezo.App.ViewModels
{
    public abstract class BaseReactiveViewModel : ReactiveObject, IActivatableViewModel, IRoutableViewModel
    {
        protected readonly ViewModelActivator ViewModelActivator = new ViewModelActivator();
        public ViewModelActivator Activator => ViewModelActivator;


        protected BaseReactiveViewModel(IScreen hostScreen = null)
        {
            // Falls back to the IScreen the bootstrapper registers in Splat.
            HostScreen = hostScreen ?? Locator.Current.GetService<IScreen>();
        }

        /// <summary>
        /// Removes every "ViewModel" occurrence from the type name, e.g. LoginViewModel gives
        /// Login. Notification handling compares this with a payload's action field.
        /// </summary>
        public virtual string UrlPathSegment => GetType().Name.Replace("ViewModel", string.Empty);

        public IScreen HostScreen { get; protected set; }

        protected ObservableAsPropertyHelper<bool> _isLoading;
        /// <summary>
        /// Reads false until a subclass assigns _isLoading.
        /// </summary>
        public bool IsLoading => _isLoading?.Value ?? false;

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }
    }
}
