/*
 * Tests the push hub client's register and user-update calls against the loopback TestBackend,
 * then the two IAccountService implementations over their stores. Each test begins with
 * TestSetup.NewDataFolder before anything is stored. The push hub test uses a separate client
 * instance per call, so the installation id it checks has to outlast any one instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Meltezo.App.Models;
using Meltezo.App.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace Spicy.Tests.Meltezo
{
    /// <summary>
    /// The two account services and the push hub client.
    /// </summary>
    public class PushHubAndAccountTests
    {
        /// <summary>
        /// Supplies the two relative route paths; the backend records them as /pushhub/register and
        /// /pushhub/user.
        /// </summary>
        private sealed class PushHub : PushHubClientService
        {
            public PushHub(IAccountService accounts, IApiCallService api) : base(accounts, api, new RecordingTracker()) { }

            protected override string Path_PushHubRegisterInstallation => "pushhub/register";
            protected override string Path_PushHubUpdateUserForInstallation => "pushhub/user";
        }

        [Fact]
        public async Task PushHub_RegistersAndUpdatesWithOneKeptInstallationId_AndStoresTheChannel()
        {
            TestSetup.NewDataFolder();
            using var backend = new TestBackend();
            var accounts = Accounts.NewSecure();
            using var api = backend.NewApi(accounts);

            // Three separate PushHub instances make calls, yet every body must carry the same
            // InstallationId, and later must report it and the channel.
            var registered = await new PushHub(accounts, api).RegisterInstallationAsync(new InstallationRegistrationModel { PushChannel = "channel-1" });
            var anonymous = await new PushHub(accounts, api).UpdateUserForInstallationAsync();
            accounts.SaveAccountToken("fox@example.com", "secret");
            var later = new PushHub(accounts, api);
            var loggedIn = await later.UpdateUserForInstallationAsync();

            Assert.All(new[] { registered, anonymous, loggedIn }, result => Assert.False(result.IsError, result.Message));
            var requests = backend.Requests.ToArray();
            Assert.Equal(new[] { "/pushhub/register", "/pushhub/user", "/pushhub/user" }, requests.Select(x => x.PathAndQuery));
            var bodies = requests.Select(x => JObject.Parse(x.Text)).ToArray();
            var installationId = (string)bodies[0]["InstallationId"];
            Assert.True(Guid.TryParse(installationId, out _));
            Assert.Equal("channel-1", (string)bodies[0]["PushChannel"]);
            Assert.All(bodies, body => Assert.Equal(installationId, (string)body["InstallationId"]));
            Assert.Equal(installationId, later.InstallationId);
            Assert.Equal("channel-1", later.RegistrationId);
            // Only the call after SaveAccountToken carries the bearer header; the first two go
            // without one.
            Assert.Equal(new[] { null, null, "Bearer secret" }, requests.Select(x => x.Authorization));
        }

        [Theory]
        [InlineData("Xamarin.Auth")]
        [InlineData("SecureStorage")]
        public void AccountService_SavesReadsBackAndClears(string store)
        {
            TestSetup.NewDataFolder();
            // The theory runs one sequence against both stores. open builds a fresh instance each
            // time, so reads through it go through storage rather than one object's memory.
            Func<IAccountService> open = store == "Xamarin.Auth"
                ? () => new DefaultAuthAccountService("Spicy", "token")
                : () => new DefaultSecureStorageAccountService("token", "username");

            var first = open();
            Assert.Null(first.GetCurrentAccount());
            Assert.False(first.IsAuthenticated());

            first.SaveAccountToken("fox@example.com", "one");
            Assert.Equal(("fox@example.com", "one"), (first.GetCurrentAccount().Email, first.GetCurrentAccount().Token));
            Assert.True(first.IsAuthenticated());

            var second = open();
            Assert.Equal(("fox@example.com", "one"), (second.GetCurrentAccount().Email, second.GetCurrentAccount().Token));
            second.SaveAccountToken("wolf@example.com", "two");
            // Saving again replaces the first account; both reads go through new instances.
            Assert.Equal(("wolf@example.com", "two"), (open().GetCurrentAccount().Email, open().GetCurrentAccount().Token));

            second.ClearAccount();
            Assert.Null(second.GetCurrentAccount());
            Assert.False(second.IsAuthenticated());
            Assert.False(open().IsAuthenticated());
        }

        [Fact]
        public async Task SecureStorageAccount_WithANameButNoToken_IsNoAccount()
        {
            TestSetup.NewDataFolder();
            // Only the user-name key is set and the token key stays empty, which must count as no
            // account.
            await SecureStorage.SetAsync("username", "fox@example.com");

            var accounts = new DefaultSecureStorageAccountService("token", "username");

            Assert.Null(accounts.GetCurrentAccount());
            Assert.False(accounts.IsAuthenticated());
        }
    }
}
