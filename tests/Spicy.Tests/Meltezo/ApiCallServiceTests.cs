/*
 * Drives the real DefaultApiCallService against a TestBackend on loopback and checks two things:
 * the OperationResult the service returns, and the requests the backend recorded. Each test builds
 * its own backend and service with using, so both are disposed when it ends. Requests holds every
 * non-ping request in arrival order, while pings are only counted. An empty Requests therefore
 * means the service never reached the endpoint. The tests cover the reachability ping, how the
 * model and file are encoded, bearer tokens and login errors, HTTP status and exception handling,
 * and the client timeout.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using LogLevel = Meltezo.Common.Services.LogLevel;

namespace Spicy.Tests.Meltezo
{
    /// <summary>
    /// DefaultApiCallService and HttpClientFactoryService against a backend on 127.0.0.1.
    /// </summary>
    public class ApiCallServiceTests
    {
        [Fact]
        public async Task ExecuteCall_SaysNotReachable_WhenThePingFails()
        {
            // With PingStatus not 200, NewApi does not wait for reachability. The expected message
            // shows the ping URL is the base URL followed by "ping".
            using var backend = new TestBackend { PingStatus = 503 };
            using var api = backend.NewApi();

            var result = await api.ExecuteCall<string>("echo", HttpMethod.Get);

            Assert.True(result.IsError);
            Assert.Equal($"The server {backend.ApiBaseUrl}ping cannot be reached.", result.Message);
            // The call stops after the failed ping, so "echo" is never requested.
            Assert.Empty(backend.Requests);
        }

        [Fact]
        public async Task ExecuteCall_SendsModelAsQueryForGet_AsJsonOtherwise_AndFileAsImagePart()
        {
            using var backend = new TestBackend();
            using var api = backend.NewApi();
            // Note is null, so the GET query expected below leaves it out while the JSON body
            // keeps it as null. The space and ampersand are escaped, giving Fox%20%26%20Co. The
            // array joins to "0,1,2", whose commas become %2C.
            var model = new { Name = "Fox & Co", Levels = new[] { 0, 1, 2 }, Note = (string)null };

            var get = await api.ExecuteCall<string>("echo", HttpMethod.Get, model);
            var post = await api.ExecuteCall<string>("echo", HttpMethod.Post, model);
            // The bytes include 0, CR LF and 255, so the image-part comparison would catch any
            // text re-encoding or line-ending change.
            var file = new byte[] { 0, 1, 2, 13, 10, 255 };
            var upload = await api.ExecuteCall<string>("upload", HttpMethod.Put, model, file: file);

            Assert.All(new[] { get, post, upload }, result => Assert.Equal((false, "ok"), (result.IsError, result.Data)));
            var requests = backend.Requests.ToArray();
            Assert.Equal(("GET", "/echo?Name=Fox%20%26%20Co&Levels=0%2C1%2C2"), (requests[0].Method, requests[0].PathAndQuery));
            Assert.Empty(requests[0].Body);
            Assert.Equal(("POST", "/echo"), (requests[1].Method, requests[1].PathAndQuery));
            Assert.StartsWith("application/json", requests[1].ContentType);
            Assert.Equal("{\"Name\":\"Fox & Co\",\"Levels\":[0,1,2],\"Note\":null}", requests[1].Text);
            Assert.Equal("PUT", requests[2].Method);
            Assert.StartsWith("multipart/form-data", requests[2].ContentType);
            Assert.Equal(file, requests[2].Part("image"));
            // When a file is sent, the model's fields do not appear in the multipart body.
            Assert.DoesNotContain("Fox", requests[2].Text);
        }

        [Fact]
        public async Task ExecuteCall_AsksForLoginWithoutCallingTheServer_AndSendsAStoredTokenEvenIfNotRequired()
        {
            using var backend = new TestBackend();
            // Fresh random keys, so the account store starts logged out.
            var accounts = Accounts.NewSecure();
            using var api = backend.NewApi(accounts);

            // With authRequired and no stored token, the service returns an authorization error
            // without sending any request.
            var refused = await api.ExecuteCall<string>("profile", HttpMethod.Get, authRequired: true);
            Assert.Equal((true, true, "Please login first."), (refused.IsError, refused.IsAuthorizationError, refused.Message));
            Assert.Empty(backend.Requests);

            // This call goes out without a token; after the save, the same optional-auth route
            // carries the bearer token, giving the three Authorization values checked below.
            await api.ExecuteCall<string>("open", HttpMethod.Get);
            accounts.SaveAccountToken("fox@example.com", "secret");
            await api.ExecuteCall<string>("open", HttpMethod.Get);
            var allowed = await api.ExecuteCall<string>("profile", HttpMethod.Get, authRequired: true);

            Assert.False(allowed.IsError);
            Assert.Equal(new[] { null, "Bearer secret", "Bearer secret" }, backend.Requests.Select(x => x.Authorization));
        }

        [Fact]
        public async Task ExecuteCall_On401_ClearsTheAccountAndGivesAnAuthorizationError()
        {
            using var backend = new TestBackend { Answer = context => TestBackend.Reply(context, 401, "") };
            var keys = Guid.NewGuid().ToString("N");
            // The keys are kept so a second store over the same keys can confirm the clearing
            // reached persistent storage, not just this instance.
            var accounts = Accounts.NewSecure(keys);
            accounts.SaveAccountToken("fox@example.com", "expired");
            using var api = backend.NewApi(accounts);

            var result = await api.ExecuteCall<string>("profile", HttpMethod.Get);

            Assert.Equal((true, true, "Please login first."), (result.IsError, result.IsAuthorizationError, result.Message));
            Assert.Null(accounts.GetCurrentAccount());
            Assert.Null(Accounts.NewSecure(keys).GetCurrentAccount());
            // A 401 leaves the API marked reachable, unlike the 500 case below.
            Assert.True(api.IsApiReachable);
        }

        [Fact]
        public async Task ExecuteCall_OnServerError_FailsAndMarksTheApiUnreachable_SoTheNextCallPingsFirst()
        {
            using var backend = new TestBackend { Answer = context => TestBackend.Reply(context, 500, "") };
            using var api = backend.NewApi();

            var result = await api.ExecuteCall<string>("echo", HttpMethod.Get);

            Assert.Equal((true, false), (result.IsError, result.IsAuthorizationError));
            Assert.Equal($"Connection failed. '{backend.ApiBaseUrl}echo' Status code: InternalServerError", result.Message);
            Assert.False(api.IsApiReachable);
            // Snapshot of the ping count: the next call after the unreachable mark must ping
            // exactly once before calling.
            var pings = backend.Pings;
            await api.ExecuteCall<string>("echo", HttpMethod.Get);
            Assert.Equal(pings + 1, backend.Pings);
        }

        [Fact]
        public async Task ExecuteCall_TurnsAnExceptionIntoAnErrorResult()
        {
            // Aborting the response makes the HTTP call throw instead of returning a status.
            using var backend = new TestBackend
            {
                Answer = context => { context.Response.Abort(); return Task.CompletedTask; }
            };
            var tracker = new RecordingTracker();
            using var api = backend.NewApi(tracker: tracker);

            var result = await api.ExecuteCall<string>("echo", HttpMethod.Get);

            Assert.True(result.IsError);
            Assert.NotNull(result.Exception);
            Assert.StartsWith($"Connection failed. '{backend.ApiBaseUrl}echo' - ", result.Message);
            Assert.False(api.IsApiReachable);
            // The exception is logged at Warning with the same instance the result carries.
            Assert.Contains(tracker.Lines, line => line.Level == LogLevel.Warning && line.Exception == result.Exception);
        }

        [Fact]
        public async Task ExecuteCall_ReportsNoData_UnlessNoDataIsOk_AndPassesServerErrorsThrough()
        {
            // The lambda captures answer, so reassigning it later changes what the backend sends
            // to later calls. Ok(null) is a success envelope whose Data is null.
            var answer = TestBackend.Ok(null);
            using var backend = new TestBackend { Answer = context => TestBackend.Reply(context, 200, answer) };
            using var api = backend.NewApi();

            var noData = await api.ExecuteCall<string>("echo", HttpMethod.Get);
            var noDataIsOk = await api.ExecuteCall<string>("echo", HttpMethod.Get, noDataIsOk: true);
            answer = "{\"IsError\":true,\"Message\":\"Name taken\",\"IsAuthorizationError\":false,\"Data\":null}";
            var serverError = await api.ExecuteCall<string>("echo", HttpMethod.Get);

            Assert.Equal((true, "No data received"), (noData.IsError, noData.Message));
            Assert.Equal((false, null), (noDataIsOk.IsError, noDataIsOk.Message));
            // A server envelope with IsError true passes its message through unchanged.
            Assert.Equal((true, "Name taken"), (serverError.IsError, serverError.Message));
        }

        [Fact]
        public async Task SlowerThanTheDefaultTimeout_FailsWithTimeoutException()
        {
            // The backend holds the answer for 3 s, while the client default timeout is 300 ms.
            // The test expects a TimeoutException within 2 s even though the call passes
            // timeoutSeconds: 10.
            using var backend = new TestBackend
            {
                Answer = async context => { await Task.Delay(3000); await TestBackend.Reply(context, 200, TestBackend.Ok("late")); }
            };
            using var api = backend.NewApi(defaultTimeout: TimeSpan.FromMilliseconds(300));

            var started = DateTime.UtcNow;
            var result = await api.ExecuteCall<string>("slow", HttpMethod.Get, timeoutSeconds: 10);

            // The backend's catch swallows the failed late write once the client has gone.
            Assert.IsType<TimeoutException>(result.Exception);
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(2));
        }
    }
}
