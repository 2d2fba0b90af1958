/*
 * Adds rule-based validation to a view model. The rules are rebuilt on each activation from
 * InitializeValidationRules. Validate runs all the rules, then publishes both a per-target Errors
 * dictionary and a single joined ErrorMessage. StartValidating also switches on the flag for
 * showing errors.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using Meltezo.App.Interactions;
using Meltezo.App.Services;
using Meltezo.Common;
using Meltezo.Common.Services;
using MvvmValidation;
using ReactiveUI;

namespace Meltezo.App.ViewModels
{
    public abstract class BaseValidatableViewModel : BaseNotifiableViewModel
    {
        private bool _showValidationErrors;
        private ObservableDictionary<string, string> _errors = null;

        protected ValidationHelper Validator { get; private set; }

        protected BaseValidatableViewModel(IAppConstants appConstants = null, INotificator notificator = null, ITracker tracker = null,
            IScreen hostScreen = null) : base(appConstants, notificator, tracker, hostScreen)
        {
            // One helper lasts for the view model's lifetime, and only its rules are replaced.
            Validator = new ValidationHelper();
            // Rules are added again on every activation, so the earlier ones are cleared first.
            this.WhenActivated((CompositeDisposable disposable) =>
            {
                Validator.RemoveAllRules();
                InitializeValidationRules();
            });
        }

        protected bool ShowValidationErrors
        {
            get => _showValidationErrors;
            set => this.RaiseAndSetIfChanged(ref _showValidationErrors, value);
        }

        public ObservableDictionary<string, string> Errors
        {
            get => _errors;
            set => this.RaiseAndSetIfChanged(ref _errors, value);
        }

        protected virtual void InitializeValidationRules()
        {
        }

        protected virtual string ValidationErrorSeparator() => Environment.NewLine;

        /// <summary>
        /// For a target of Email with the text Required, this yields "Email: Required".
        /// </summary>
        protected virtual string ErrorString(ValidationError validationError) => $"{validationError.Target}: {validationError.ErrorText}";

        protected virtual bool Validate()
        {
            var result = Validator.ValidateAll();
            Errors = result.AsObservableDictionary();
            // With no errors this yields an empty string. Two errors become two such strings
            // joined by a newline.
            ErrorMessage = string.Join(ValidationErrorSeparator(), result.ErrorList.Select(ErrorString));
            return result.IsValid;
        }

        protected virtual bool StartValidating()
        {
            // The flag is never reset here, so errors stay visible after the first explicit
            // validation.
            ShowValidationErrors = true;
            return Validate();
        }
    }
}
