/*
 * Builds the library's services by hand in dependency order, each constructor taking services made
 * before it, then runs a fixed sequence of backend, push-hub and account-store calls. Every result
 * is printed rather than checked. The account is cleared at the start and at fixed points in
 * between, so the login-required and push-hub cases depend on this order of calls.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Meltezo.App.Models;
using Meltezo.App.Services;
using Meltezo.Common;
using LogLevel = Meltezo.Common.Services.LogLevel;

namespace MeltezoApp.Example
{
    /// <summary>
    /// The library's one short example: calls the backend whose base URL is the first argument
    /// (for example http://127.0.0.1:5080/, as served by stubs/ApiServer), keeps an account and
    /// registers the device with the push hub. Prints one line per result.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // Falls back to the stub server's default address when no argument is given.
            var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";

            // The services as an app's bootstrapper builds them.
            var tracker = new DefaultTracker(LogLevel.Warning);
            var httpFactory = new HttpClientFactoryService(TimeSpan.FromSeconds(10));
            var routes = new ApiRoutes(baseUrl);
            var accounts = new DefaultSecureStorageAccountService("token", "username");
            var api = new DefaultApiCallService(tracker, accounts, routes, httpFactory);
            var pushHub = new ExamplePushHubClient(accounts, api, tracker);
            // Starts logged out, so a token kept in secure storage from an earlier run cannot make
            // the first login-required call succeed.
            accounts.ClearAccount();

            // Backend calls.
            var model = new { Name = "Fox", Levels = new[] { 0, 1, 2 } };
            // The same model is sent with GET and with POST, so the echoed Data shows how each
            // method carries the name and the array.
            Print("GET with a model", await api.ExecuteCall<string>("echo", HttpMethod.Get, model));
            Print("POST with a model", await api.ExecuteCall<string>("echo", HttpMethod.Post, model));
            // A file with no model; the stub server reports a multipart body only by the size of
            // its part named image.
            Print("File upload", await api.ExecuteCall<string>("upload", HttpMethod.Post, file: new byte[] { 1, 2, 3, 4, 5 }));
            // Runs before any token is saved, with authRequired set, to show how a missing login
            // comes back.
            Print("Login required, no login", await api.ExecuteCall<string>("profile", HttpMethod.Get, authRequired: true));
            accounts.SaveAccountToken("fox@example.com", "secret-token");
            // The same call once a token is saved; the stub echoes the bearer token it received.
            Print("Login required, logged in", await api.ExecuteCall<string>("profile", HttpMethod.Get, authRequired: true));

            // Push hub: the installation id is kept in Preferences, the channel stored.
            Print("Register installation", await pushHub.RegisterInstallationAsync(new InstallationRegistrationModel { PushChannel = "channel-1" }));
            // Comes after SaveAccountToken and before ClearAccount, so a user is logged in while
            // the installation is tied to a user.
            Print("Update user for installation", await pushHub.UpdateUserForInstallationAsync());
            accounts.ClearAccount();
            // Describe prints none for a null account, which is what a cleared store should give.
            Console.WriteLine($"Secure storage account after ClearAccount: {Describe(accounts.GetCurrentAccount())}");

            // The Xamarin.Auth account store.
            var authAccounts = new DefaultAuthAccountService("Spicy", "token");
            authAccounts.SaveAccountToken("fox@example.com", "auth-token");
            // The second store goes through the same save, read and clear cycle, with
            // IsAuthenticated printed beside each read.
            Console.WriteLine($"Auth account after save: {Describe(authAccounts.GetCurrentAccount())}, IsAuthenticated={authAccounts.IsAuthenticated()}");
            authAccounts.ClearAccount();
            Console.WriteLine($"Auth account after ClearAccount: {Describe(authAccounts.GetCurrentAccount())}, IsAuthenticated={authAccounts.IsAuthenticated()}");

            api.Dispose();
        }

        /// <summary>
        /// A null Message or Data prints as the word null, so a missing value can be told apart
        /// from an empty one.
        /// </summary>
        private static void Print(string call, OperationResult<string> result) =>
            Console.WriteLine($"{call}: IsError={result.IsError}, Message={result.Message ?? "null"}, Data={result.Data ?? "null"}");

        private static string Describe(AccountInfo account) =>
            account == null ? "none" : $"{account.Email} / {account.Token}";

        /// <summary>
        /// The base URL comes from the command line; the ping path matches the stub server's
        /// default.
        /// </summary>
        private sealed class ApiRoutes : IApiRouteProvider
        {
            public ApiRoutes(string baseUrl) => ApiBaseUrl = baseUrl;

            public string ApiBaseUrl { get; }

            public string ApiPingPath => "ping";
        }

        /// <summary>
        /// Supplies the two route paths that PushHubClientService reads through overridable
        /// properties.
        /// </summary>
        private sealed class ExamplePushHubClient : PushHubClientService
        {
            public ExamplePushHubClient(IAccountService accounts, IApiCallService api, Meltezo.Common.Services.ITracker tracker)
                : base(accounts, api, tracker)
            {
            }

            protected override string Path_PushHubRegisterInstallation => "pushhub/register";

            protected override string Path_PushHubUpdateUserForInstallation => "pushhub/user";
        }
    }
}
