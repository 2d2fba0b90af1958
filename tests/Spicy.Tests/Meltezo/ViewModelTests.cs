/*
 * The test class is itself the screen, constants, notificator and API for the view model, so a
 * view model built with this test routes its notifications, API calls and app name into the test's
 * own lists. OrdersViewModel exposes BaseApiCallViewModel's protected helpers as public methods.
 * xUnit creates a new instance for each test, so these lists and the tracker start empty every
 * time. The notification key gets a random suffix so MessagingCenter messages from other tests do
 * not arrive here. Error prompts go through the static Interactions.Errors handler, registered
 * only for a test's duration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Meltezo.App.Interactions;
using Meltezo.App.Services;
using Meltezo.App.ViewModels;
using Meltezo.Common;
using ReactiveUI;
using Xamarin.Forms;
using Xunit;
using LogLevel = Meltezo.Common.Services.LogLevel;

namespace Spicy.Tests.Meltezo
{
    /// <summary>
    /// The view-model bases and DefaultTracker. The test itself is the view model's screen,
    /// constants, notificator and API.
    /// </summary>
    public class ViewModelTests : IScreen, IAppConstants, INotificator, IApiCallService
    {
        public RoutingState Router { get; } = new RoutingState();
        /// <summary>
        /// Random suffix keeps this test's MessagingCenter channel apart from other tests.
        /// </summary>
        public string NotificationReceivedKey { get; } = "Notification." + Guid.NewGuid().ToString("N");
        public string AppName => "Spicy";

        private readonly List<(string, IDictionary<string, string>)> _shown = new List<(string, IDictionary<string, string>)>();
        void INotificator.ShowNotification(string title, IDictionary<string, string> pushData) => _shown.Add((title, pushData));

        private readonly List<object[]> _calls = new List<object[]>();
        private readonly OperationResult<string> _answer = new OperationResult<string> { Data = "ok" };
        /// <summary>
        /// Records every argument in order for the comparison in the pass-through test.
        /// </summary>
        Task<OperationResult<T>> IApiCallService.ExecuteCall<T>(string relativeUrl, HttpMethod httpMethod, object model, int timeoutSeconds,
            byte[] file, bool authRequired, bool noDataIsOk, CancellationToken cancellationToken)
        {
            _calls.Add(new object[] { relativeUrl, httpMethod, model, timeoutSeconds, file, authRequired, noDataIsOk, cancellationToken });
            // The cast through object works only when T is string, which is the only type these
            // tests use.
            return Task.FromResult((OperationResult<T>)(object)_answer);
        }

        private readonly RecordingTracker _tracker = new RecordingTracker();

        // UrlPathSegment "Orders".
        private sealed class OrdersViewModel : BaseApiCallViewModel
        {
            /// <summary>
            /// The test fills every constructor slot except the tracker.
            /// </summary>
            public OrdersViewModel(ViewModelTests test) : base(test, test, test, test._tracker, test) { }

            public List<IDictionary<string, string>> Handled { get; } = new List<IDictionary<string, string>>();
            /// <summary>
            /// Records the push data that reaches this view model, so routing can be checked.
            /// </summary>
            protected override void HandleNotificationForThisVM(IDictionary<string, string> pushData) => Handled.Add(pushData);

            public Task<OperationResult<string>> Safely(Func<Task<OperationResult<string>>> operation) => DoStuffSafely(operation);
            public Task<OperationResult<string>> ApiCall(string url, HttpMethod method, object model, byte[] file, CancellationToken token) =>
                DoApiCallSafely<string>(url, method, model, file: file, authRequired: true, noDataIsOk: true, cancellationToken: token);
            public Task Execute(Func<Task<OperationResult<string>>> operation, Func<bool> canExecute, Action<OperationResult<string>> success,
                Action<OperationResult<string>, string> error) => CommandExecute(operation, canExecute, success, error);
        }

        private OrdersViewModel NewViewModel() => new OrdersViewModel(this);

        // Answers the Errors prompts in turn (the last answer repeats), keeping them.
        private static IDisposable AnswerErrors(List<OperationResult> prompts, params ErrorRecoveryOption[] answers) =>
            Interactions.Errors.RegisterHandler(context =>
            {
                prompts.Add(context.Input);
                context.SetOutput(answers[Math.Min(prompts.Count, answers.Length) - 1]);
            });

        [Fact]
        public async Task DoStuffSafely_TurnsAnExceptionIntoAnErrorResult_AndLogsIt()
        {
            var failure = new InvalidOperationException("boom");

            // The operation throws as soon as it is invoked; the result's Message must equal the
            // exception's.
            var result = await NewViewModel().Safely(() => throw failure);

            Assert.Equal((true, "boom"), (result.IsError, result.Message));
            Assert.Same(failure, result.Exception);
            Assert.Contains(_tracker.Lines, line => line.Level == LogLevel.Error && line.Exception == failure);
        }

        [Fact]
        public async Task CommandExecute_OnError_RunsAgainOnRetry_AndReportsOperationFailedOnAbort()
        {
            var prompts = new List<OperationResult>();
            using var _ = AnswerErrors(prompts, ErrorRecoveryOption.Retry, ErrorRecoveryOption.Abort);
            var failed = new OperationResult<string> { IsError = true, Message = "Server down" };
            var failed2 = new OperationResult<string> { IsError = true, Message = "Still down" };
            var errors = new List<(OperationResult<string>, string)>();
            // runs decides the outcome: the first run returns failed and every later run returns
            // failed2.
            var (successes, runs) = (0, 0);

            await NewViewModel().Execute(() => Task.FromResult(runs++ == 0 ? failed : failed2), () => true, _ => successes++, (result, text) => errors.Add((result, text)));

            // Trace: the first run fails and the prompt is answered Retry; the second run fails
            // and is answered Abort. The error callback then gets the last result with "Operation
            // failed.", and success never runs.
            Assert.Equal(new OperationResult[] { failed, failed2 }, prompts);
            Assert.Equal(new[] { (failed2, "Operation failed.") }, errors);
            Assert.Equal(0, successes);
        }

        [Theory]
        [InlineData("authorization error", "Authorization required.")]
        [InlineData("cannot execute", "Validation errors. Please correct and try again.")]
        [InlineData("success", null)]
        public async Task CommandExecute_WithoutPrompt(string outcome, string expectedError)
        {
            var prompts = new List<OperationResult>();
            using var _ = AnswerErrors(prompts, ErrorRecoveryOption.Abort);
            // The first letter of outcome picks the case: 'a' is an authorization error, 'c' makes
            // canExecute false, 's' is a success.
            var result = outcome[0] == 'a'
                ? new OperationResult<string> { IsError = true, IsAuthorizationError = true, Message = "Please login first." }
                : new OperationResult<string> { Data = "ok" };
            var errors = new List<(OperationResult<string> Result, string Text)>();
            var successes = new List<OperationResult<string>>();

            await NewViewModel().Execute(() => Task.FromResult(result), () => outcome[0] != 'c', successes.Add, (r, text) => errors.Add((r, text)));

            Assert.Empty(prompts);
            // SingleOrDefault on an empty list gives the default tuple with a null Text, which
            // matches the success case; more than one error would throw.
            Assert.Equal(expectedError, errors.SingleOrDefault().Text);
            // In the cannot-execute case the error callback receives a null result.
            Assert.Equal(outcome[0] == 'a' ? result : null, errors.SingleOrDefault().Result);
            Assert.Equal(outcome[0] == 's' ? new[] { result } : new OperationResult<string>[0], successes);
        }

        [Fact]
        public async Task DoApiCallSafely_PassesTheCallAndItsResultThrough()
        {
            var model = new { Name = "Fox" };
            var file = new byte[] { 1, 2 };
            var token = new CancellationTokenSource().Token;

            var result = await NewViewModel().ApiCall("orders", HttpMethod.Put, model, file, token);

            Assert.Same(_answer, result);
            // ApiCall passes no timeout, so the 30 is the default supplied by DoApiCallSafely;
            // authRequired and noDataIsOk arrive as true.
            Assert.Equal(new object[] { "orders", HttpMethod.Put, model, 30, file, true, true, token }, _calls.Single());
        }

        [Fact]
        public void Notification_GoesToItsScreenOrToTheNotificator_OnlyWhileActivated()
        {
            var viewModel = NewViewModel();
            var mine = new Dictionary<string, string> { ["action"] = "Orders", ["id"] = "7" };
            var other = new Dictionary<string, string> { ["action"] = "Chat" };
            void Send(IDictionary<string, string> data) =>
                MessagingCenter.Send<object, IDictionary<string, string>>(this, NotificationReceivedKey, data);

            // Sent before activation, so it must reach neither Handled nor the notificator.
            Send(mine);
            var activation = viewModel.Activator.Activate();
            // While activated, the message whose action matches this view model goes to Handled.
            // The other action goes to the notificator with AppName as its title.
            Send(mine);
            Send(other);
            activation.Dispose();
            // After the activation is disposed, messages are ignored again.
            Send(other);

            Assert.Equal(new[] { mine }, viewModel.Handled);
            Assert.Equal(new[] { ("Spicy", (IDictionary<string, string>)other) }, _shown);
        }

        [Fact]
        public async Task DefaultTracker_WritesOnlyLinesAtOrAboveTheMinimumLevel()
        {
            var tracker = new DefaultTracker(LogLevel.Warning);
            // Console.Out is restored in finally, so a failure does not leave later tests writing
            // into this buffer.
            var (output, console) = (new StringWriter(), Console.Out);
            Console.SetOut(output);
            try
            {
                tracker.Log(LogLevel.Debug, "quiet detail");
                tracker.Log(LogLevel.Warning, "slow answer");
                await tracker.LogAsync(LogLevel.Error, "call failed", new InvalidOperationException("boom"));
            }
            finally
            {
                Console.SetOut(console);
            }

            var lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            // The Debug line is below the Warning minimum and must be absent, leaving exactly two
            // lines.
            Assert.Matches(@"\[Warning\] .* - 'slow answer'\. $", lines[0]);
            // The Error line is expected to carry a bracketed ViewModelTests. prefix from the
            // caller information, followed by the exception's type and message.
            Assert.Matches(@"\[Error\] \[ViewModelTests\..* - 'call failed'\. System.InvalidOperationException: boom", lines[1]);
        }
    }
}
