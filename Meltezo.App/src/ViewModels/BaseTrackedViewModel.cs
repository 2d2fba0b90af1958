/*
 * Runs view-model operations that return an OperationResult so that thrown exceptions are logged
 * and turned into results instead of reaching the caller. It also drives commands through a fixed
 * order: a validation gate, then the operation, then an error-recovery prompt, then the success or
 * error callbacks. The tracker resolved in the constructor is shared by both paths for error
 * logging. A retry chosen in the prompt re-enters CommandExecute, so the whole sequence, including
 * the gate, runs again.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Meltezo.Common;
using Meltezo.Common.Services;
using ReactiveUI;
using Splat;
using LogLevel = Meltezo.Common.Services.LogLevel;

namespace Meltezo.App.ViewModels
{
    public abstract class BaseTrackedViewModel : BaseReactiveViewModel
    {
        protected ITracker Tracker;

        protected BaseTrackedViewModel(ITracker tracker = null,
            IScreen hostScreen = null) : base(hostScreen)
        {
            // An explicitly passed tracker wins; otherwise the one registered with the service
            // locator is used.
            Tracker = tracker ?? Locator.Current.GetService<ITracker>();
        }

        protected virtual async Task<OperationResult<TData>> DoStuffSafely<TData>(
            Func<CancellationToken, Task<OperationResult<TData>>> operation,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                return await operation(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Logging comes before building the result, so every caught exception is recorded
                // once here.
                await Tracker.LogAsync(LogLevel.Error, exception.Message, exception).ConfigureAwait(false);

                return new OperationResult<TData>
                {
                    IsError = true,
                    Message = exception.Message,
                    Exception = exception
                };
            }
        }

        protected virtual async Task<OperationResult<TData>> DoStuffSafely<TData>(
            Func<Task<OperationResult<TData>>> operation,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Adapts a token-less operation by wrapping it in a lambda that ignores the token, so
            // the token never reaches the operation.
            return await DoStuffSafely<TData>(token => operation(), cancellationToken).ConfigureAwait(false);
        }

        protected virtual async Task CommandExecute<TData>(Func<Task<OperationResult<TData>>> operationAsync,
            Func<bool> canExecute = null,
            Action<OperationResult<TData>> successAction = null,
            Action<OperationResult<TData>, string> errorAction = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            OperationResult<TData> result = null;
            try
            {
                // Only an explicit false blocks the command; a null predicate lets it run. The
                // error callback then gets a null result.
                if (canExecute?.Invoke() == false)
                {
                    errorAction?.Invoke(null, "Validation errors. Please correct and try again.");
                    return;
                }

                result = await operationAsync().ConfigureAwait(false);
                if (result.IsError)
                {
                    if (!result.IsAuthorizationError)
                    {
                        // Non-authorization errors are handed to the shared Errors interaction,
                        // whose handler chooses a recovery option. The handling is subscribed on
                        // the main-thread scheduler.
                        var recovery = await Interactions.Interactions.Errors.Handle(result).SubscribeOn(RxApp.MainThreadScheduler);
                        switch (recovery)
                        {
                            // Each retry is a nested call, so the handler alone decides how many
                            // times the operation repeats.
                            case Interactions.ErrorRecoveryOption.Retry:
                                // A retry runs the operation again and handles its new result.
                                await CommandExecute(operationAsync, canExecute, successAction, errorAction, cancellationToken)
                                    .ConfigureAwait(false);
                                break;
                            default:
                                errorAction?.Invoke(result, "Operation failed.");
                                break;
                        }
                    }
                    else
                    {
                        errorAction?.Invoke(result, "Authorization required.");
                    }
                }
                else
                {
                    // A result that is not flagged as an error but is an authorization error is
                    // still treated as a failure, and the success callback is skipped.
                    if (result.IsAuthorizationError)
                    {
                        errorAction?.Invoke(result, "Authorization required.");
                        return;
                    }

                    successAction?.Invoke(result);
                }
            }
            catch (Exception exception)
            {
                // If operationAsync itself threw, result is still null here, so the error callback
                // receives null together with the exception message.
                await Tracker.LogAsync(LogLevel.Error, exception.Message, exception).ConfigureAwait(false);
                errorAction?.Invoke(result, exception.Message);
            }
        }
    }
}
