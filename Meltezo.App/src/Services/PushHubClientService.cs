/*
 * Registers this device's push channel with a backend push hub through the API call service, and
 * links the current user to that installation. Subclasses supply both endpoint paths. The
 * installation id and the last registration id are kept in Xamarin.Essentials Preferences, so they
 * survive restarts. Both calls post with a 30-second timeout.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Meltezo.App.Models;
using Meltezo.Common;
using Meltezo.Common.Services;
using Splat;
using LogLevel = Meltezo.Common.Services.LogLevel;
using Xamarin.Essentials;

namespace Meltezo.App.Services
{
    /// <summary>
    /// Abstract default implementation for the notification hub.
    /// Needed for the backend pushhub to know which device should receive the push notification.
    /// </summary>
    public abstract class PushHubClientService : TrackedService, IPushHubClientService
    {
        protected abstract string Path_PushHubRegisterInstallation { get; }
        protected abstract string Path_PushHubUpdateUserForInstallation { get; }

        private readonly string _installationIdKey = "PushHubClientService.InstallationId";
        /// <summary>
        /// The id is a GUID created on first read and stored, so every later read, across launches,
        /// returns the same value.
        /// </summary>
        public string InstallationId
        {
            get
            {
                if (!Preferences.ContainsKey(_installationIdKey))
                {
                    Preferences.Set(_installationIdKey, Guid.NewGuid().ToString());
                }

                return Preferences.Get(_installationIdKey, null);
            }
        }

        public string RegistrationId
        {
            get { return Preferences.Get("PushHubClientService.RegistrationId", null); }
            private set { Preferences.Set("PushHubClientService.RegistrationId", value); }
        }

        private readonly IApiCallService _apiCallService;
        private readonly IAccountService _accountService;
        
        protected PushHubClientService(
            IAccountService accountService = null,
            IApiCallService apiCallService = null,
            ITracker tracker = null) : base(tracker)
        {
            _accountService = accountService ?? Splat.Locator.Current.GetService<IAccountService>();
            _apiCallService = apiCallService ?? Splat.Locator.Current.GetService<IApiCallService>();
        }

        public async Task<OperationResult<string>> RegisterInstallationAsync(InstallationRegistrationModel installationRegistration)
        {
            try
            {
                // The channel is saved as RegistrationId before the call, so it is kept even when
                // the registration request fails.
                RegistrationId = installationRegistration.PushChannel;
                installationRegistration.InstallationId = InstallationId;
                    // ExecuteCall turns request failures into error results itself; the catch
                    // below handles exceptions raised outside it, such as those from a null
                    // installationRegistration.
                    return await _apiCallService.ExecuteCall<string>(Path_PushHubRegisterInstallation, HttpMethod.Post, installationRegistration, 30).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await Tracker.LogAsync(LogLevel.Warning, nameof(RegisterInstallationAsync) + " failed.", ex).ConfigureAwait(false);
                return new OperationResult<string>(ex, null);
            }
        }

        public async Task<OperationResult<string>> UpdateUserForInstallationAsync()
        {
            try
            {
                // authRequired follows IsAuthenticated, so a logged-in user whose token is empty
                // gets an early error from ExecuteCall, while an anonymous call still goes out
                // without a token.
                return await _apiCallService.ExecuteCall<string>(Path_PushHubUpdateUserForInstallation, HttpMethod.Post, new { InstallationId = InstallationId }, 30, authRequired: _accountService.IsAuthenticated()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await Tracker.LogAsync(LogLevel.Warning, nameof(UpdateUserForInstallationAsync) + " failed.", ex).ConfigureAwait(false);
                return new OperationResult<string>(ex, null);
            }
        }
    }
}
